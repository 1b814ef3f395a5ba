/*
 * Shows the Items collection as a spreadsheet-like grid of ContentPresenters, with an optional
 * header row and header column, and acts as its own scrolling surface for a ScrollViewer. Each
 * measure pass copies MinimumCellSize into the cell sizes, computes the full extent, then grows or
 * shrinks the grid of presenters to just cover the given space, keeping presenters whose position
 * survives. addvisualcell binds each new presenter to one item by row-major position and picks a
 * template by header position. ArrangeOverride then places the presenters edge to edge. The
 * IScrollInfo members move the offsets in whole-cell steps, clamp them to the extent and request a
 * new arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EldaRix.UX.Spreadsheets
{
    public class UniformGridDataPresenter: ItemsControl, IScrollInfo
    {
        public UniformGridDataPresenter()
        {
            // Must exist before the first measure, because addvisualcell appends to it and
            // VisualChildrenCount reads its count.
            m_uilist = new LinkedList<ContentPresenter>();
            // Size.Empty marks the extent as not yet calculated. MeasureOverride recalculates it on
            // every measure.
            m_extent = Size.Empty;
        }

        /// <summary>
        /// Kind of cell that addvisualcell works out from a cell's grid position; it chooses which
        /// template the presenter gets.
        /// </summary>
        protected enum VisualCellType { Data, RowHeader, ColumnHeader, Corner }

        #region Dependency Properties
        /// <summary>
        /// Also the row stride for mapping grid positions to items, and, with an infinite width,
        /// the number of non-header columns that get presenters.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns",
                typeof(int),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(0));

        [Category("Content")]
        [Description("The number of columns in the table, excluding the header.")]
        public int Columns
        {
            get
            {
                return (int)GetValue(ColumnsProperty);
            }
            set
            {
                SetValue(ColumnsProperty, value);
            }
        }

        /// <summary>
        /// Sets the extent height and, with an infinite height, the number of non-header rows that
        /// get presenters.
        /// </summary>
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows",
                typeof(int),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(0));

        [Category("Content")]
        [Description("The number of rows in the table, excluding the header.")]
        public int Rows
        {
            get
            {
                return (int)GetValue(RowsProperty);
            }
            set
            {
                SetValue(RowsProperty, value);
            }
        }

        /// <summary>
        /// MeasureOverride copies this into both the data cell size and the header cell size on
        /// every pass. Headers and data cells are therefore always the same size, 100 by 25 by
        /// default.
        /// </summary>
        public static readonly DependencyProperty MinimumCellSizeProperty =
            DependencyProperty.Register("MinimumCellSize",
                typeof(Size),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(new Size(100,25)));

        [Category("Layout")]
        [Description("The minimum size for each cell.")]
        public Size MinimumCellSize
        {
            get
            {
                return (Size)GetValue(MinimumCellSizeProperty);
            }
            set
            {
                SetValue(MinimumCellSizeProperty, value);
            }
        }

        /// <summary>
        /// When true, the grid gains one presenter row at the top, and the extent gains one header
        /// cell height.
        /// </summary>
        public static readonly DependencyProperty HasColumnHeaderProperty =
            DependencyProperty.Register("HasColumnHeader",
                typeof(bool),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(false));
        [Category("Layout")]
        [Description("True if the table has a column header.")]
        public bool HasColumnHeader
        {
            get
            {
                return (bool)GetValue(HasColumnHeaderProperty);
            }
            set
            {
                SetValue(HasColumnHeaderProperty, value);
            }
        }

        /// <summary>
        /// When true, the grid gains one presenter column at the left, and the extent gains one
        /// header cell width.
        /// </summary>
        public static readonly DependencyProperty HasRowHeaderProperty =
            DependencyProperty.Register("HasRowHeader",
                typeof(bool),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(false));

        [Category("Layout")]
        [Description("True if the table has a row header.")]
        public bool HasRowHeader
        {
            get
            {
                return (bool)GetValue(HasRowHeaderProperty);
            }
            set
            {
                SetValue(HasRowHeaderProperty, value);
            }
        }

        /// <summary>
        /// Only presenters whose position maps to an existing item get a template. Presenters past
        /// the end of Items have neither content nor template.
        /// </summary>
        public static readonly DependencyProperty DataCellTemplateProperty =
            DependencyProperty.Register("DataCellTemplate",
                typeof(DataTemplate),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(null));

        [Category("Appearance")]
        [Description("Data template for the cells in the table.")]
        public DataTemplate DataCellTemplate
        {
            get
            {
                return (DataTemplate)GetValue(DataCellTemplateProperty);
            }
            set
            {
                SetValue(DataCellTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty RowHeaderCellTemplateProperty =
            DependencyProperty.Register("RowHeaderCellTemplate",
                typeof(DataTemplate),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(null));

        [Category("Appearance")]
        [Description("Data template for the cells in the row header.")]
        public DataTemplate RowHeaderCellTemplate
        {
            get
            {
                return (DataTemplate)GetValue(RowHeaderCellTemplateProperty);
            }
            set
            {
                SetValue(RowHeaderCellTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty ColumnHeaderCellTemplateProperty =
            DependencyProperty.Register("ColumnHeaderCellTemplate",
                typeof(DataTemplate),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(null));

        [Category("Appearance")]
        [Description("Data template for the cells in the column header.")]
        public DataTemplate ColumnHeaderCellTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ColumnHeaderCellTemplateProperty);
            }
            set
            {
                SetValue(ColumnHeaderCellTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty CornerHeaderCellTemplateProperty =
            DependencyProperty.Register("CornerHeaderCellTemplate",
                typeof(DataTemplate),
                typeof(UniformGridDataPresenter),
                new UIPropertyMetadata(null));

        [Category("Appearance")]
        [Description("Data template for the corner cell.")]
        public DataTemplate CornerHeaderCellTemplate
        {
            get
            {
                return (DataTemplate)GetValue(CornerHeaderCellTemplateProperty);
            }
            set
            {
                SetValue(CornerHeaderCellTemplateProperty, value);
            }
        }
        #endregion

        #region Visual Tree
        /// <summary>
        /// Mouse wheel steps are this many cells. With the default 25 high cells, one wheel step
        /// down moves 100 units.
        /// </summary>
        protected const double m_mousewheelmultiple = 4;

                // The grid of UI elements representing the visual cells.
        protected ContentPresenter[,] m_uigrid;
        // All of the visual elements as a flat collection, for layout operations.
        protected LinkedList<ContentPresenter> m_uilist;

        // dimensions of the visual grid are minimal to contain the cells it displays, but also has an include at least one row and column header cell if they exist (and more depending on the size)
        protected int m_visibleuicolumns;
        /// <summary>
        /// Together with m_visibleuicolumns, this gives the current size of m_uigrid, indexed
        /// [column, row]. updatevisualgrid reads both as the old size to decide which presenters to
        /// reuse or remove.
        /// </summary>
        protected int m_visibleuirows;

/** <summary>Add a visual member to the grid.</summary>*/
        protected void addvisualcell(ContentPresenter[,] grid, int x, int y)
        {
            // Cell (0,0) is the corner whenever either header exists. So with only a column
            // header, that cell still gets the corner template, not the column header template.
            VisualCellType celltype = VisualCellType.Data;

            // determine whether this is in the header to set the appropriate template
            if ((x == 0 && HasRowHeader) || (y == 0 && HasColumnHeader))
            {
                if (x == 0 && HasRowHeader) celltype = VisualCellType.RowHeader;
                if (y == 0 && HasColumnHeader) celltype = VisualCellType.ColumnHeader;
                if (x == 0 && y == 0) celltype = VisualCellType.Corner;
            }

            // the index of the item shown by this cell
            int datacellindex = y * Columns + x;

            ContentPresenter c = new ContentPresenter();

            // Header positions count toward the index too. With Columns = 4, cell (2,1) shows item
            // 1*4+2 = 6, and with headers the item at index 0 is the one shown in the corner.
            if (datacellindex < Items.Count)
            {
                // The path "." with the item as Source makes the item itself the presenter's
                // content.
                Binding b = new Binding(".");
                b.Source = Items[datacellindex];
                b.Mode = BindingMode.TwoWay;
                c.SetBinding(ContentPresenter.ContentProperty, b);

                // default to the data cell template
                c.ContentTemplate = DataCellTemplate;

                #region template selection
                // Data cells keep the DataCellTemplate set above; only the three header kinds
                // replace it.
                switch (celltype)
                {
                    case VisualCellType.ColumnHeader:
                        c.ContentTemplate = ColumnHeaderCellTemplate;
                        break;
                    case VisualCellType.RowHeader:
                        c.ContentTemplate = RowHeaderCellTemplate;
                        break;
                    case VisualCellType.Corner:
                        c.ContentTemplate = CornerHeaderCellTemplate;
                        break;
                }
                #endregion
            }

            // Registering the presenter as a visual child and appending it to m_uilist must go
            // together. VisualChildrenCount and GetVisualChild answer from that list alone.
            AddVisualChild(c);

            grid[x,y] = c;
            m_uilist.AddLast(c);
        }

        /// <summary>
        /// Equals the number of presenters currently in m_uilist, which updatevisualgrid keeps in
        /// step with its AddVisualChild and RemoveVisualChild calls.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return m_uilist.Count;
            }
        }

        /// <summary>
        /// ElementAt walks the linked list, so child order is the order in which presenters were
        /// added.
        /// </summary>
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return m_uilist.ElementAt(index);
        }

        #endregion

        #region Layout

        // The size of the extent of the entire grid.
        protected Size m_extent;
        // The currently visible offset.
        protected Vector m_offset;
        // The currently visible size of the whole canvas.
        protected Size m_viewport;

        // The minimum size, as given to the IScrollInfo ViewportSize.
        // The size of cells is configurable.
        protected Size m_cornercellsize;
        /// <summary>
        /// Besides sizing data cells, this is the step for line and wheel scrolling and the unit
        /// that offsets snap to.
        /// </summary>
        protected Size m_cellsize;

        // The grid coordinates of the top-left and bottom-right visible cells, subject to scrolling.
        protected int m_leftcell, m_topcell, m_rightcell, m_bottomcell;

        /// <summary>
        /// The order matters here. Cell sizes are set first because calculateextent and
        /// updatevisualgrid both read them. With the default sizes, both headers and a 250 by 100
        /// constraint, 150 by 75 is left for data, so the grid becomes 1+ceil(1.5)=3 columns by
        /// 1+ceil(3)=4 rows.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            m_cellsize = MinimumCellSize;
            m_cornercellsize = MinimumCellSize;

            // calculate extent
            calculateextent();

            // update the grid of visible cells, depending on the size of the viewport
            updatevisualgrid(constraint);

            // Stored after the grid update, and it becomes ViewportWidth and ViewportHeight, so
            // paging and offset clamping use the full constraint including the header space.
            m_viewport = constraint;

            // The desired size is the whole extent, not the constraint, whatever space the parent
            // offers.
            return m_extent;
        }

        /// <summary>Update the vsiible UI grid given the size of the viewport.</summary>
        protected void updatevisualgrid(Size viewport)
        {
            // if we need an extra column to account for the row header, or have room for an extra column for content
            int newuicolumns = HasRowHeader ? 1 : 0;
            // Keeps the previous dimensions before they are overwritten, so existing presenters
            // can be matched by position.
            int olduicolumns = m_visibleuicolumns;

            // if we need an extra row to account for the col header, or if we have room for an extra row for content
            int newuirows = HasColumnHeader ? 1 : 0;
            int olduirows = m_visibleuirows;

            // Header cells take their fixed size first; only the remainder is divided among data
            // cells.
            if (HasRowHeader) viewport.Width -= m_cornercellsize.Width;
            if (HasColumnHeader) viewport.Height -= m_cornercellsize.Height;

            // With no room left for data, only the header row and column, if any, are counted.
            if (viewport.Width > 0 && viewport.Height > 0)
            {
                // Ceiling gives a partly visible cell at the edge its own presenter. An infinite
                // width shows every column.
                newuicolumns += double.IsInfinity(viewport.Width) ? Columns : (int)Math.Ceiling(viewport.Width / m_cellsize.Width);
                newuirows += double.IsInfinity(viewport.Height) ? Rows : (int)Math.Ceiling(viewport.Height / m_cellsize.Height);
            }

            // Only reachable with neither header and no room for data, in which case all grid
            // state is reset.
            if (newuirows < 1 && newuicolumns < 1)
            {
                // clear the grid
                m_visibleuicolumns = 0;
                m_visibleuirows = 0;
                m_uigrid = null;
                return;
            }

            // Same dimensions mean the existing presenters and their bindings are left untouched.
            if (newuicolumns == olduicolumns && newuirows == olduirows) return;

            ContentPresenter[,] newgrid = new ContentPresenter[newuicolumns, newuirows];

            // now do necessary additions and removals bassed on the old and new rows and columns
            for (int y = 0; y < newuirows; y++)
            {
                // Positions inside both old bounds reuse the presenter already at [x,y]. Any
                // position in a new row or column, or every position when there was no grid, gets
                // a fresh presenter.
                for (int x = 0; x < newuicolumns; x++)
                {
                    // if we're creating a new column or row, add the UI to the visual and logical tree (or remove if shrinking)
                    if (x >= olduicolumns || y >= olduirows || m_uigrid == null)
                        addvisualcell(newgrid, x, y);
                    else newgrid[x, y] = m_uigrid[x, y];
                }
            }

            // Drops presenters in columns beyond the new width, over all old rows, from both the
            // visual children and the flat list.
            if (olduicolumns > newuicolumns)
            {
                for (int x = newuicolumns; x < olduicolumns; x++)
                {
                    for (int y = 0; y < olduirows; y++)
                    {
                        RemoveVisualChild(m_uigrid[x, y]);
                        m_uilist.Remove(m_uigrid[x, y]);
                    }
                }
            }

            // Drops presenters in rows beyond the new height, across all old columns.
            if (olduirows > newuirows)
            {
                for (int y = newuirows; y < olduirows; y++)
                {
                    for (int x = 0; x < olduicolumns; x++)
                    {
                        RemoveVisualChild(m_uigrid[x, y]);
                        m_uilist.Remove(m_uigrid[x, y]);
                    }
                }
            }

            // The old array is replaced only after the removal loops, which still index into it.
            m_uigrid = newgrid;

            m_visibleuicolumns = newuicolumns;
            m_visibleuirows = newuirows;
        }

        /// <summary>
        /// Full scrollable size. For example, with a row header, 3 columns and 100-wide cells, the
        /// width is 100 + 3*100 = 400.
        /// </summary>
        protected void calculateextent()
        {
            m_extent = new Size((HasRowHeader ? m_cornercellsize.Width : 0) + m_cellsize.Width * Columns,
                (HasColumnHeader ? m_cornercellsize.Height : 0) + m_cellsize.Height * Rows);
        }

        /// <summary>
        /// Lays the presenters out row by row from the top-left corner. The first row and column
        /// use the header cell size when those headers exist. With default sizes and both headers,
        /// cell (2,1) lands at x = 100+100 = 200, y = 25.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (m_uigrid == null || m_visibleuicolumns == 0 || m_visibleuirows == 0) return base.ArrangeOverride(arrangeBounds);

            double x, y;
            x = y = 0;

            double cellwidth, cellheight;

            #region Arrange
            for (int y2 = 0; y2 < m_visibleuirows; y2++)
            {
                cellheight = m_cellsize.Height;

                if (y2 == 0 && HasColumnHeader) cellheight = m_cornercellsize.Height;

                for (int x2 = 0; x2 < m_visibleuicolumns; x2++)
                {
                    cellwidth = m_cellsize.Width;
                    if (x2 == 0 && HasRowHeader) cellwidth = m_cornercellsize.Width;

                    Rect r = new Rect(x, y, cellwidth, cellheight);

                    m_uigrid[x2, y2].Arrange(r);

                    x += cellwidth;
                }

                y += cellheight;
                x = 0;
            }
            #endregion


            // Reports that all of the offered bounds were used.
            return arrangeBounds;
        }
        #endregion

        #region IScrollInfo
        /// <summary>
        /// One cell height per line. SetVerticalOffset then snaps the result to a cell boundary and
        /// clamps it to the extent.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + m_cellsize.Height);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - m_cellsize.Width);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + m_cellsize.Width);
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - m_cellsize.Height);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + m_cellsize.Height * m_mousewheelmultiple);
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - m_cellsize.Width * m_mousewheelmultiple);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + m_cellsize.Width * m_mousewheelmultiple);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - m_cellsize.Height * m_mousewheelmultiple);
        }

        /// <summary>
        /// A page is the stored viewport height, which includes any header row.
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        /// <summary>
        /// Stored and returned exactly as the scroll owner sets it.
        /// </summary>
        protected bool m_canhorizontallyscroll;
        public bool CanHorizontallyScroll
        {
            get
            {
                return m_canhorizontallyscroll;
            }
            set
            {
                m_canhorizontallyscroll = value;
            }
        }

        protected bool m_canverticallyscroll;
        public bool CanVerticallyScroll
        {
            get
            {
                return m_canverticallyscroll;
            }
            set
            {
                m_canverticallyscroll = value;
            }
        }

        /// <summary>
        /// Value from the last calculateextent, so it reflects the most recent measure.
        /// </summary>
        public double ExtentHeight
        {
            get {
                return m_extent.Height;
            }
        }

        public double ExtentWidth
        {
            get
            {
                return m_extent.Width;
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return m_offset.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return m_offset.Y;
            }
        }

        /// <summary>
        /// The constraint stored by the last MeasureOverride.
        /// </summary>
        public double ViewportHeight
        {
            get
            {
                return m_viewport.Height;
            }
        }

        public double ViewportWidth
        {
            get
            {
                return m_viewport.Width;
            }
        }

        /// <summary>
        /// The ScrollViewer that hosts this control, as assigned through the property.
        /// </summary>
        protected ScrollViewer m_scrollowner;
        public ScrollViewer ScrollOwner
        {
            get
            {
                return m_scrollowner;
            }
            set
            {
                m_scrollowner = value;
            }
        }

         /**maintain the fact that the left X onscreen is on a discrete cell boundary by using zero-based array indices, not offsets */
        public void SetHorizontalOffset(double offset)
        {
            // Floors the offset to a whole column, then clamps it. For example, 250 with 100-wide
            // cells gives column 2 and offset 200. When the viewport is wider than the extent, the
            // upper bound is negative and Max yields 0.
            m_leftcell = 0;

            if (m_cellsize.Width != 0)
            {
                m_leftcell = (int)Math.Floor(offset / m_cellsize.Width);
                offset = m_leftcell * m_cellsize.Width;
            }

            offset = Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth));

            // Arrange is invalidated only when the snapped and clamped offset actually changes.
            if (offset != m_offset.X)
            {
                m_offset.X = offset;
                InvalidateArrange();
            }
        }

        /**maintain the fact that the top X onscreen is on a discrete cell boundary by using zero-based array indices, not offsets */
        public void SetVerticalOffset(double offset)
        {
            // Same snapping as the horizontal case: 60 with 25-high cells gives row 2 and offset
            // 50, before clamping to [0, ExtentHeight - ViewportHeight].
            m_topcell = 0;

            if (m_cellsize.Height != 0)
            {
                m_topcell = (int)Math.Floor(offset / m_cellsize.Height);
                offset = m_topcell * m_cellsize.Height;
            }

            offset = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight));

            if (offset != m_offset.Y)
            {
                m_offset.Y = offset;
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Returns the requested rectangle as is and leaves the offsets unchanged.
        /// </summary>
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            return rectangle;

        }
        #endregion
    }
}
