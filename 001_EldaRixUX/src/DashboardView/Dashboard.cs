/*
 * Hosts dashboard items on a grid canvas and turns mouse input into select, highlight, move,
 * resize and close actions on a DashboardViewModel. Each item sits in a DashboardItemWrapper. The
 * wrapper's grid edges and selection flags are bound to the item's view model, and changes to
 * those flags add, retune or remove an adorner. A press on a wrapper selects it and then opens a
 * Move action. Mouse moves become whole-cell deltas, and releasing the button or leaving the
 * dashboard ends the action. The grid panel is only known after a layout pass, and the ViewModel
 * field is assigned from outside.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.ComponentModel;

namespace EldaRix.UX.DashboardView
{
    [TemplatePart(Name = "PART_itemspresenter", Type = typeof(ItemsPresenter))]
    [TemplatePart(Name = "PART_gcscroll", Type = typeof(GridCanvas))]
    [TemplatePart(Name = "PART_gc", Type = typeof(GridCanvas))]
    public class Dashboard : ItemsControl
    {
        #region Dependency Properties
        /// <summary>
        /// Registered with a default of 100 and no change callback, so this class itself takes no
        /// action when it changes.
        /// </summary>
        public static readonly DependencyProperty GridWidthProperty
            = DependencyProperty.Register("GridWidth", typeof(double), typeof(Dashboard), new UIPropertyMetadata((double)100.0));
        [Category("Layout"), Description("The number of grid columns. 100 results in a canvas that is 100% the width of it's container.")]
        public double GridWidth
        {
            get { return (double)this.GetValue(GridWidthProperty); }
            set { this.SetValue(GridWidthProperty, value); }
        }

        public static readonly DependencyProperty GridHeightProperty
            = DependencyProperty.Register("GridHeight", typeof(double), typeof(Dashboard), new UIPropertyMetadata((double)100.0));
        [Category("Layout"), Description("The number of grid rows. 100 results in a canvas that is 100% the height of it's container.")]
        public double GridHeight
        {
            get { return (double)this.GetValue(GridHeightProperty); }
            set { this.SetValue(GridHeightProperty, value); }
        }

        /// <summary>
        /// The default of 1.0 means no zoom; like the grid sizes it has no change callback here.
        /// </summary>
        public static readonly DependencyProperty ScaleFactorProperty
            = DependencyProperty.Register("ScaleFactor", typeof(double), typeof(Dashboard), new UIPropertyMetadata((double)1.0));
        [Category("Layout"), Description("The scaling factor (horizontal and vertical) for zooming the content.")]
        public double ScaleFactor
        {
            get { return (double)this.GetValue(ScaleFactorProperty); }
            set { this.SetValue(ScaleFactorProperty, value); }
        }

        /// <summary>
        /// The registered default is false, but the constructor sets true as a local value, which
        /// outranks style setters.
        /// </summary>
        public static readonly DependencyProperty IsEditModeProperty
            = DependencyProperty.Register("IsEditMode", typeof(bool), typeof(Dashboard), new UIPropertyMetadata((bool)false));
        [Category("Behaviour"), Description("True if the control is in design & edit mode.")]
        public bool IsEditMode
        {
            get { return (bool)this.GetValue(IsEditModeProperty); }
            set { this.SetValue(IsEditModeProperty, value); }
        }
        #endregion

        #region class DashboardItemWrapper

        /// <summary>
        /// Item container generated for each dashboard item. Its Content is the item's view model,
        /// and it keeps the owning Dashboard so a press can start a drag and a selection can raise
        /// the item in the grid panel.
        /// </summary>
        public class DashboardItemWrapper : ContentControl
        {
            protected Dashboard m_parent;
            /// <summary>
            /// Present only while the item is selected or highlighted and an adorner layer was
            /// found; null otherwise.
            /// </summary>
            protected DashboardItemAdorner m_adorner;

            public bool IsSelected
            {
                get { return (bool)this.GetValue(IsSelectedProperty); }
                set { this.SetValue(IsSelectedProperty, value); }
            }

            /// <summary>
            /// Bound to the view model's IsSelected.Value in PrepareContainerForItemOverride, so
            /// view-model changes reach the adorner through StateChanged.
            /// </summary>
            public static readonly DependencyProperty IsSelectedProperty =
                DependencyProperty.Register("IsSelected", typeof(bool), typeof(DashboardItemWrapper), new UIPropertyMetadata(false, StateChanged));


            public bool IsHighlighted
            {
                get { return (bool)this.GetValue(IsHighlightedProperty); }
                set { this.SetValue(IsHighlightedProperty, value); }
            }

            public static readonly DependencyProperty IsHighlightedProperty =
                DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(DashboardItemWrapper), new UIPropertyMetadata(false, StateChanged));

            /// <summary>
            /// Shared by both flags; UpdateVisualState re-reads both view-model flags instead of
            /// using e.NewValue, so either change gives the same result.
            /// </summary>
            protected static void StateChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
            {
                (dobj as DashboardItemWrapper).UpdateVisualState();
            }

            /// <summary>
            /// Update the appearance state of this control, to represent its current selection & highlight state.
            /// </summary>
            public void UpdateVisualState()
            {
                // NULL state.
                if ((ViewModel.IsSelected.Value == false) && (ViewModel.IsHighlighted.Value == false))
                {
                    // there's an adorner installed...
                    if (m_adorner != null)
                    {
                        // If no layer is found, the field is still cleared, so a later selection
                        // builds a new adorner.
                        var layer = AdornerLayer.GetAdornerLayer(this);
                        if (layer != null) layer.Remove(m_adorner);
                        m_adorner = null;
                    }
                }
                else
                {
                    // if we dont have one already, make one
                    if (m_adorner == null)
                    {
                        // Without an adorner layer no adorner is made, and the next flag change
                        // tries again.
                        var layer = AdornerLayer.GetAdornerLayer(this);
                        if (layer != null)
                        {
                            // The initial mode comes from the parent; the block below switches it
                            // to Highlight when the item is only highlighted.
                            m_adorner = new DashboardItemAdorner(this, new DashboardItemAdornerPanel(ViewModel.ParentDashboard.GetSelectionModeForItem(ViewModel), this));                            
                            layer.Add(m_adorner);
                        }
                    }

                    // adjust the visible state.
                    if (m_adorner != null)
                    {
                        // Selection wins: an item that is both selected and highlighted shows the
                        // parent's selection mode.
                        var panel = m_adorner.AdorningElement as DashboardItemAdornerPanel;
                        if (ViewModel.IsSelected.Value == true)
                        {
                            panel.Mode = ViewModel.ParentDashboard.GetSelectionModeForItem(ViewModel);
                        }
                        else
                        {
                            panel.Mode = DashboardItemAdornerPanelEditMode.Highlight;
                        }

                    }
                }
            }

            /// <summary>
            /// Null when Content is not a DashboardItemViewModel; the mouse handlers and
            /// UpdateVisualState dereference it directly.
            /// </summary>
            public DashboardItemViewModel ViewModel { get { return Content as DashboardItemViewModel; } }
            protected DependencyObject m_dependencyobject { get { return Content as DependencyObject; } }
            public Dashboard Dashboard { get { return m_parent; } }

            public DashboardItemWrapper(Dashboard parent)
            {
                if (parent == null) throw new Exception("DashboardItemWrapper() - with null parent.");
                m_parent = parent;

                // Added without handledEventsToo, so the drag starts only if no child element
                // marked the left press handled.
                this.AddHandler(ContentControl.MouseLeftButtonDownEvent, new MouseButtonEventHandler(UnhandledMouseLeftButtonDown));
            }

            protected void UnhandledMouseLeftButtonDown(object sender, MouseEventArgs e)
            {
                // The press point is taken relative to the grid panel, the same space
                // OnPreviewMouseMove uses to measure cell deltas.
                m_parent.startdrag(e.GetPosition(m_parent.p_gridpanel), this);
            }

            protected override void OnMouseEnter(MouseEventArgs e)
            {
                base.OnMouseEnter(e);
                // Entering an item that is already selected or highlighted does nothing, so a
                // selection adorner is not downgraded to a highlight.
                if ((ViewModel.IsSelected.Value == false) && (ViewModel.IsHighlighted.Value == false))
                    HighlightItem();
            }

            protected override void OnMouseLeave(MouseEventArgs e)
            {
                // adorner is not officially part of this control, onmouseleave gets called multiple times... 
                // who knows why?
                Point p = Mouse.GetPosition(this);
                // If the pointer, in this element's coordinates, hits the adorner, the leave is
                // swallowed before base runs and the highlight stays.
                if (m_adorner != null)
                {
                    var overVisualTreeItem = VisualTreeHelper.HitTest(m_adorner, p);
                    if (overVisualTreeItem != null)
                        return;
                }

                base.OnMouseLeave(e);

                // Selected items keep their state on leave; only a bare highlight is cleared.
                if (ViewModel.IsSelected.Value == false)
                    ClearState();
            }

            /// <summary>
            /// The preview event tunnels before the bubbling press that starts a drag, so the item
            /// is selected before the Move action opens.
            /// </summary>
            protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                base.OnPreviewMouseLeftButtonDown(e);
                if (ViewModel.IsSelected.Value == false)
                    SelectItem();
            }

            public void ClearState()
            {
                ViewModel.ClearState();
            }

            public void HighlightItem()
            {
                // dashboard controls highlight state?
                if (!ViewModel.ParentDashboard.CanItemHighlight(ViewModel)) return;

                ViewModel.HighlightItem();
            }

            public void SelectItem()
            {
                // tells the parent control to clear state if this item isnt already selected.
                if (!ViewModel.ParentDashboard.PreItemSelect(ViewModel, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    return;


                // Reached only when PreItemSelect returns true; either Shift key sets its second
                // argument, which CloseSelectedItems passes as true.
                ViewModel.SelectItem();
                
                m_parent.p_gridpanel.BringItemToTop(this);
            }

    }
        #endregion
        #region Properties

        protected ItemsPresenter p_itemspresenter;
        /// <summary>
        /// The first visual child of the items presenter, refetched on every layout pass; null
        /// until the first one.
        /// </summary>
        protected GridCanvas p_gridpanel;
        protected ScrollViewer p_scrollviewer;
        /// <summary>
        /// Assigned by the caller. Drag start, resize and close use it without a null check, while
        /// mouse handling and enddrag skip work when it is null.
        /// </summary>
        public DashboardViewModel ViewModel;

        public GridCanvas Panel { get { return p_gridpanel; } }

        /// <summary>
        /// Grid-panel point that the next cell delta is measured from; non-null only during a drag,
        /// and advanced by whole cells after each move.
        /// </summary>
        protected Point? m_dragpoint;
        /// <summary>
        /// Wrapper pressed to start the drag; Move only checks it for null.
        /// </summary>
        protected DashboardItemWrapper m_dragitem;
#endregion
        #region Start & End Of Monitor
        public Dashboard()
        {
            IsEditMode = true;
        }
        #endregion
        #region Item Presenter

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container gets this dashboard as its parent, which the wrapper
            // constructor requires.
            return new DashboardItemWrapper(this);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            DashboardItemWrapper dashboarditemview = element as DashboardItemWrapper;

            base.PrepareContainerForItemOverride(element, item);

            // Each container uses the dashboard's ItemTemplate directly as its ContentTemplate.
            dashboarditemview.ContentTemplate = this.ItemTemplate;

            // Items that are not DashboardItemViewModel get no grid position or selection
            // bindings.
            if (item is DashboardItemViewModel)
            {
                Binding b;
                DashboardItemViewModel dv = item as DashboardItemViewModel;

                // grid layout
                b = new Binding("X1.Value") { Source = dv };
                // The four edge bindings place the wrapper on the GridCanvas in grid units, so
                // changing X1, Y1, X2 or Y2 in the view model moves or resizes it.
                dashboarditemview.SetBinding(GridCanvas.GridLeftProperty, b);

                b = new Binding("Y1.Value") { Source = dv };
                dashboarditemview.SetBinding(GridCanvas.GridTopProperty, b);

                b = new Binding("X2.Value") { Source = dv };
                dashboarditemview.SetBinding(GridCanvas.GridRightProperty, b);

                b = new Binding("Y2.Value") { Source = dv };
                dashboarditemview.SetBinding(GridCanvas.GridBottomProperty, b);

                // boolean properties for resizers
                b = new Binding("IsSelected.Value") { Source = dv };
                // These two bindings fire the wrapper's StateChanged callback, which is how
                // view-model selection reaches the adorner.
                dashboarditemview.SetBinding(DashboardItemWrapper.IsSelectedProperty, b);

                b = new Binding("IsHighlighted.Value") { Source = dv };
                dashboarditemview.SetBinding(DashboardItemWrapper.IsHighlightedProperty, b);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already wrappers serve as their own containers; everything else gets
            // a new wrapper.
            if (!(item is DashboardItemWrapper)) return false;
            return true;
        }

        #endregion
        #region Template Tracking

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The lookup is cast to ScrollViewer; if the part is missing or another type, the
            // field stays null and EnsureGridCellIsVisible returns early.
            p_scrollviewer = this.GetTemplateChild("PART_gcscroll") as ScrollViewer;

            p_itemspresenter = this.GetTemplateChild("PART_itemspresenter") as ItemsPresenter;
            if (p_itemspresenter != null)
            {
                // The items panel exists inside the presenter only after layout, so its reference
                // is taken on each LayoutUpdated rather than here.
                p_itemspresenter.LayoutUpdated += new EventHandler(p_itemspresenter_LayoutUpdated);
            }
        }

        void p_itemspresenter_LayoutUpdated(object sender, EventArgs e)
        {
            // The cast yields null if the items panel is not a GridCanvas.
            p_gridpanel = VisualTreeHelper.GetChild(p_itemspresenter, 0) as GridCanvas;
        }

        #endregion

        /// <summary>
        /// Scroll the content to show a an arbitrary grid cell (doesnt have to contain an item)
        /// </summary>
        public void EnsureGridCellIsVisible(double gx, double gy)
        {
            if (p_scrollviewer == null || p_gridpanel == null) return;

            // The cell's panel position is translated into scroll viewer coordinates, and its X
            // and Y go straight to the horizontal and vertical offsets.
            Point p = p_gridpanel.GetGridCellLocation(gx, gy);
            p = p_gridpanel.TranslatePoint(p, p_scrollviewer);

            p_scrollviewer.ScrollToHorizontalOffset(p.X);
            p_scrollviewer.ScrollToVerticalOffset(p.Y);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A press whose original source is the scroll viewer itself landed on empty space. All
            // item states are cleared and base handling is skipped.
            if ((e.OriginalSource == p_scrollviewer) && (ViewModel != null))
            {
                ViewModel.ClearAllItemStates();
            }
            else
                base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Any left release inside the dashboard ends the drag and calls EndAction, even if no
            // drag was active.
            enddrag();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (m_dragpoint.HasValue)
            {
                if (ViewModel != null)
                {
                    Point current = e.GetPosition(p_gridpanel);
                    Size cellsize = p_gridpanel.CellSize;

                    // Example with 20-pixel cells: moving 5 px right gives 0.25, Ceiling 1, so the
                    // item moves one cell and the anchor advances 20 px. Moving 5 px left gives
                    // -0.25, Ceiling 0, so nothing moves and the anchor stays.
                    double d1x = Math.Ceiling((current.X - m_dragpoint.Value.X) / cellsize.Width);
                    double dy = Math.Ceiling((current.Y - m_dragpoint.Value.Y) / cellsize.Height);

                    // dont send empty deltas. when the user moves the mouse >1 pixel, then >cellsize.x, 'ceiling' will give us empty vals.
                    if (d1x != 0 || dy != 0)
                    {
                        Move(m_dragitem, d1x, dy);
                    }

                    // keep the last updated point, so users have to move atleast 1 full cell at a time.
                    m_dragpoint = new Point(m_dragpoint.Value.X + d1x * cellsize.Width, m_dragpoint.Value.Y + dy * cellsize.Height);
                }
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the dashboard ends any drag, so a release outside it cannot leave a Move
            // action open.
            enddrag();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Called from a wrapper's unhandled left press; the Move action stays open until enddrag.
        /// </summary>
        protected void startdrag(Point p, DashboardItemWrapper wrapper)
        {
            m_dragpoint = p;
            m_dragitem = wrapper;
            ViewModel.BeginEditAction(DashboardItemEditAction.Move);
        }

        /// <summary>
        /// Clears drag state and calls EndAction whenever a view model is set, whether or not a
        /// drag began.
        /// </summary>
        protected void enddrag()
        {
            m_dragpoint = null;
            m_dragitem = null;
            if (ViewModel != null)
                ViewModel.EndAction();
        }

        /// <summary>
        /// Only opens the edge action; the Resize*Edge calls send the deltas.
        /// </summary>
        public void BeginResize(DashboardItemEditAction resizeedge)
        {
            ViewModel.BeginEditAction(resizeedge);
        }

        // delta is in grid units. UI will round to precisely 1 units moved.

        public void ResizeTopEdge(DashboardItemWrapper leaditem, double delta)
        {
            // The lead item only gates the call; the delta goes to the dashboard view model, not
            // to the item. The same holds for the other edges and Move.
            if (leaditem == null) return;
            ViewModel.ResizeTopEdge(delta);
        }

        public void ResizeLeftEdge(DashboardItemWrapper leaditem, double delta)
        {
            if (leaditem == null) return;
            ViewModel.ResizeLeftEdge(delta);
        }

        public void ResizeRightEdge(DashboardItemWrapper leaditem, double delta)
        {
            if (leaditem == null) return;
            ViewModel.ResizeRightEdge(delta);
        }

        public void ResizeBottomEdge(DashboardItemWrapper leaditem, double delta)
        {
            if (leaditem == null) return;
            ViewModel.ResizeBottomEdge(delta);
        }

        public void Move(DashboardItemWrapper leaditem, double deltax, double deltay)
        {
            if (leaditem == null) return;
            ViewModel.Move(deltax, deltay);
        }

        // smart close- if mouse was clicked over an non-selected item, include it in the items being deleted.

        public void CloseSelectedItems(DashboardItemWrapper leaditem)
        {
            if (leaditem == null) return;

            // A pressed but unselected item is first added to the selection, with true as the
            // additive argument, if PreItemSelect allows it.
            if (leaditem.ViewModel.IsSelected.Value == false)
            {
                if (ViewModel.PreItemSelect(leaditem.ViewModel, true))
                    leaditem.ViewModel.SelectItem();
            }

            ViewModel.BeginEditAction(DashboardItemEditAction.Close);
            // Dispatcher.Invoke runs the close synchronously on the dispatcher thread, so
            // EndAction follows only after it returns.
            Dispatcher.Invoke(new CommonVoidDelegate(ViewModel.CloseSelectedItems));
            ViewModel.EndAction();
        }
    }
}
