using System;
using System.Linq;
using System.Windows;

namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// A "ChartTrace" is a visual component used to draw a line onto a "FunctionChart".  The 
    /// trace represents a single line that might include data for many channels
    /// </summary>
    public class ChartTrace : System.Windows.FrameworkElement
    {
        /// <summary>
        /// defines the property of the chart site containing the Origin of the chart.  By specifying an origin,
        /// this will  define which of the edges of the chart the axes are attached to, and specify the location
        /// of the zero points of the axes.
        /// </summary>
        public static readonly DependencyProperty OriginProperty
                 = DependencyProperty.Register("Origin",
                                               typeof(ChartAxisOrigin),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(ChartAxisOrigin.BottomLeft, FrameworkPropertyMetadataOptions.AffectsMeasure));


        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Origin of chart.")]
        public ChartAxisOrigin Origin
        {
            get { return (ChartAxisOrigin)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        /// <summary>
        /// Defines the property for the data to be displayed in the trace.  The data is defined using
        /// the ChartData class.  This class is basically a collection of nodes each node containing
        /// a pair of X-Y coordinates that will be used to create points on the trace.
        /// </summary>
        public static readonly DependencyProperty DataProperty
                 = DependencyProperty.Register("Data",
                                               typeof(ChartData),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(null,
                                               FrameworkPropertyMetadataOptions.AffectsMeasure, OnDataPropertyChanged));

        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Data to display")]
        public ChartData Data
        {
            get { return (ChartData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }


        /// <summary>
        /// Defines the variable for the chart axis that correlates to the data that defines the Range, or X-value.  The
        /// chart trace uses this Range axis to evaluate the position from ChartData that will be drawn.
        /// </summary>
        public static readonly DependencyProperty RangeAxisProperty
                 = DependencyProperty.Register("RangeAxis",
                                               typeof(ChartAxis),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(null,
                                               FrameworkPropertyMetadataOptions.AffectsMeasure));


        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("The axis used to define the range of the data (typically the X-axis).")]
        public ChartAxis RangeAxis
        {
            get { return (ChartAxis)GetValue(RangeAxisProperty); }
            set { SetValue(RangeAxisProperty, value); }
        }


        /// <summary>
        /// Defines the variable for the chart axis that correlates to the data that defines the Value, or Y-value.  The
        /// chart trace uses this Value axis to evaluate the position from ChartData that will be drawn.
        /// </summary>
        public static readonly DependencyProperty ValueAxisProperty
                 = DependencyProperty.Register("ValueAxis",
                                               typeof(ChartAxis),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(null,
                                               FrameworkPropertyMetadataOptions.AffectsMeasure));

        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("The axis used to define the value of the data (typically the Y-axis).")]
        public ChartAxis ValueAxis
        {
            get { return (ChartAxis)GetValue(ValueAxisProperty); }
            set { SetValue(ValueAxisProperty, value); }
        }

        /// <summary>
        /// An encapsulated set of properties that determine that way the line is drawn.
        /// </summary>
        public static readonly DependencyProperty DataLinePropertiesProperty
                 = DependencyProperty.Register("DataLineProperties",
                                               typeof(LineProperties),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(new LineProperties(System.Windows.Media.Brushes.Blue),
                                               FrameworkPropertyMetadataOptions.AffectsMeasure));


        [System.ComponentModel.Description("The line properties for the data-trace line.")]
        [System.ComponentModel.Category("Appearance")]
        public LineProperties DataLineProperties
        {
            get { return (LineProperties)GetValue(DataLinePropertiesProperty); }
            set { SetValue(DataLinePropertiesProperty, value); }
        }


        /// <summary>
        /// This defines the Brush used to draw the enclosed area (down to the very bottom of the
        /// chart site).
        /// </summary>
        public static readonly DependencyProperty TraceAreaBrushProperty
                 = DependencyProperty.Register("TraceAreaBrush",
                                               typeof(System.Windows.Media.Brush),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(64, 0, 0, 255)), FrameworkPropertyMetadataOptions.AffectsRender));


        [System.ComponentModel.Description("The brush used to draw the trace area.")]
        [System.ComponentModel.Category("Appearance")]
        public System.Windows.Media.Brush TraceAreaBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TraceAreaBrushProperty); }
            set { SetValue(TraceAreaBrushProperty, value); }
        }

        /// <summary>
        /// This property defines the style of data-node markers.
        /// </summary>
        public static readonly DependencyProperty MarkerPropertiesProperty
                 = DependencyProperty.Register("MarkerProperties",
                                               typeof(ChartMarkerProperties),
                                               typeof(ChartTrace),
                                               new FrameworkPropertyMetadata(new ChartMarkerProperties(EldaRix.UX.Logging.RecordedEventMarkerStyle.Square, System.Windows.Media.Colors.Blue, 5, 1),
                                               FrameworkPropertyMetadataOptions.AffectsRender));


        [System.ComponentModel.Description("Defines the properties of the chart markers marking the position of data-nodes."), System.ComponentModel.Category("Appearance")]
        public ChartMarkerProperties MarkerProperties
        {
            get { return (ChartMarkerProperties)GetValue(MarkerPropertiesProperty); }
            set { SetValue(MarkerPropertiesProperty, value); }
        }


        protected System.Windows.Media.VisualCollection _children;


        /// <summary>
        /// This method is used to get the number of child-visuals.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Child visuals are held in _children. It is created in the constructor, so this
                // never sees null.
                return _children.Count;
            }
        }

        /// <summary>
        /// This method is used to get access to contained visuals.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected override System.Windows.Media.Visual GetVisualChild(Int32 index)
        {
            // WPF expects an out-of-range index to throw rather than return null.
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _children[index];
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ChartTrace()
        {
            _children = new System.Windows.Media.VisualCollection(this);
        }




        /// <summary>
        /// This method renders the trace into a child visual, based on
        /// most recent values contained in this object.
        /// </summary>
        protected void createvisual()
        {
            // Renders into a fresh DrawingVisual and replaces any previous child, so at most one
            // child visual is held at a time.
            System.Windows.Media.DrawingVisual visual = new System.Windows.Media.DrawingVisual();
            System.Windows.Media.DrawingContext context = visual.RenderOpen();

            dorender(context);

            context.Close();

            _children.Clear();
            _children.Add(visual);
        }

        protected static void OnDataPropertyChanged(System.Windows.DependencyObject dobj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }


        protected override Size ArrangeOverride(Size finalSize)
        {


            return base.ArrangeOverride(finalSize); ;
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            dorender(drawingContext);
        }

        /// <summary>
        /// Draws in a fixed order: filled area first, then the line on top, then the markers on top
        /// of both.
        /// </summary>
        protected void dorender(System.Windows.Media.DrawingContext drawingContext)
        {


            ChartAxis xaxis = RangeAxis;
            ChartAxis yaxis = ValueAxis;
            ChartData data = Data;

            Rect bounds = new Rect(0,0, ActualWidth, ActualHeight);

            System.Windows.Media.RectangleGeometry rgeom = new System.Windows.Media.RectangleGeometry(bounds);

            // Nothing is drawn until data and both axes are set. The clip geometry above is built
            // first but only used once these checks pass.
            if (data == null || xaxis == null || yaxis == null)
            {
                return;
            }

            if (data.Count == 0)
            {
                return;
            }


            // prepare the positional points on the graph for each of the data-points
            // in the data-collection ....

            Point[] pos = new Point[data.Count];

            double[] range_norm_pos = new double[data.Count];
            double[] value_norm_pos = new double[data.Count];

            bool[] validpoints = new bool[data.Count];

            for(int i=0;i < data.Count;i++)
            {
                double x_offset = xaxis.GetAxisValueOffset(data[i].X);
                double y_offset = yaxis.GetAxisValueOffset(data[i].Y);

                // Maps the axis offset into the visible window as a 0..1 fraction, so a point at
                // the view start gives 0 and at the view end gives 1. For example, with ViewStart
                // 10, ViewEnd 30 and an offset of 25, the result is (25 - 10) / 20 = 0.75. Values
                // outside 0..1 lie outside the view but are still kept for the line and area.
                range_norm_pos[i] = (x_offset - xaxis.ViewStart) / (xaxis.ViewEnd - xaxis.ViewStart);
                value_norm_pos[i] = (y_offset - yaxis.ViewStart) / (yaxis.ViewEnd - yaxis.ViewStart);

                pos[i] = getpointfromoffsets(range_norm_pos[i], value_norm_pos[i], bounds, xaxis,yaxis);

                // A point is valid only when both fractions fall within 0..1. Only valid points
                // get a marker, while the line and the area use every point and rely on the clip
                // to bounds.
                validpoints[i] = (range_norm_pos[i] >= 0.0 && range_norm_pos[i] <= 1.0) && (value_norm_pos[i]>= 0.0 && value_norm_pos[i] <= 1.0);

            }

            // The clip to the element bounds keeps out-of-view parts of the area and line from
            // drawing over neighbouring elements. It must be pushed before any drawing below.
            drawingContext.PushClip(rgeom);

            // next draw the interior area of the function ....
            if (TraceAreaBrush != null && data.Count > 1)
            {
                System.Windows.Media.PathGeometry geom = new System.Windows.Media.PathGeometry();
                System.Windows.Media.PathFigure fig = new System.Windows.Media.PathFigure();

                // add the points ....
                fig.StartPoint = pos[0];

                for(int i=0;i < data.Count; i++)
                {
                    // Segments are unstroked because this figure is only filled; the outline is
                    // drawn separately by the data line. The first segment repeats the start
                    // point, which leaves the fill shape unchanged.
                    fig.Segments.Add(new System.Windows.Media.LineSegment(pos[i], false));
                }

                // create points that are located on the "baseline" (the edge of the site where the normalized
                // value-axis position is 0 (the last point and the first point ...)
                fig.Segments.Add(new System.Windows.Media.LineSegment(getpointfromoffsets(range_norm_pos[data.Count - 1], 0, bounds, xaxis, yaxis), false));
                // Closing the figure through two points at value fraction 0 drops verticals from
                // the last and first data points to the baseline. The enclosed area therefore runs
                // down to the value-axis zero edge rather than to the lowest data point.
                fig.Segments.Add(new System.Windows.Media.LineSegment(getpointfromoffsets(range_norm_pos[0], 0, bounds, xaxis, yaxis), false));

                fig.IsClosed = true;

                fig.Freeze();

                geom.Figures.Add(fig);
                geom.Freeze();

                drawingContext.DrawGeometry(TraceAreaBrush, null, geom);

                
            }

            if (DataLineProperties != null && data.Count > 1)
            {
                System.Windows.Media.PathGeometry geom = new System.Windows.Media.PathGeometry();
                System.Windows.Media.PathFigure fig = new System.Windows.Media.PathFigure();

                // add the points ....
                fig.StartPoint = pos[0];
                fig.IsClosed = false;

                System.Windows.Media.Pen drawpen = DataLineProperties.DrawingPen;

                // Starts at index 1 because pos[0] is already the figure start. Segments are
                // stroked so the pen draws the connecting line.
                for (int i = 1; i < data.Count; i++)
                {
                    fig.Segments.Add(new System.Windows.Media.LineSegment(pos[i], true));
                }

                fig.Freeze();

                geom.Figures.Add(fig);
                geom.Freeze();

                drawingContext.DrawGeometry(null, drawpen, geom);

            }

            // draw the figure marker at each data point....
            if (MarkerProperties != null)
            {
                for(int i=0;i < data.Count; i++)
                {
                    if (validpoints[i] == true)
                    {
                        drawmarker(pos[i], data[i], drawingContext);
                    }
                }

            }

            
        }

        /// <summary>
        /// this marks the position of the figure marker at each data point.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="node"></param>
        /// <param name="drawingContext"></param>
        protected void drawmarker(Point p, ChartDataNode node, System.Windows.Media.DrawingContext drawingContext)
        {
            ChartMarkerProperties markerprops = MarkerProperties;
            if (markerprops == null)
            {
                return;
            }

            // The None style draws nothing at all, not even the brush fill.
            if (markerprops.Symbol == EldaRix.UX.Logging.RecordedEventMarkerStyle.None)
            {
                return;
            }

            switch (markerprops.Symbol)
            {
                case EldaRix.UX.Logging.RecordedEventMarkerStyle.Circle:
                    drawingContext.DrawEllipse(markerprops.MarkerBrush, markerprops.MarkerPen, p, markerprops.Radius, markerprops.Radius);
                    break;
                case EldaRix.UX.Logging.RecordedEventMarkerStyle.Square:
                    // The square is offset by Radius from the point but sized by Size, so it is
                    // centred on the point only when Size is twice Radius.
                    Rect r = new Rect(p.X - markerprops.Radius, p.Y - markerprops.Radius, markerprops.Size, markerprops.Size);
                    drawingContext.DrawRectangle(markerprops.MarkerBrush, markerprops.MarkerPen, r);
                    break;
                case EldaRix.UX.Logging.RecordedEventMarkerStyle.Plus:
                    drawingContext.DrawLine(markerprops.MarkerPen, new Point(p.X - markerprops.Radius, p.Y),
                                              new Point(p.X + markerprops.Radius, p.Y));
                    drawingContext.DrawLine(markerprops.MarkerPen, new Point(p.X, p.Y - markerprops.Radius),
                                            new Point(p.X, p.Y + markerprops.Radius));
                    break;
                case EldaRix.UX.Logging.RecordedEventMarkerStyle.Cross:
                    drawingContext.DrawLine(markerprops.MarkerPen, new Point(p.X - markerprops.Radius, p.Y - markerprops.Radius),
                                              new Point(p.X + markerprops.Radius, p.Y + markerprops.Radius));
                    drawingContext.DrawLine(markerprops.MarkerPen, new Point(p.X + markerprops.Radius, p.Y - markerprops.Radius),
                                            new Point(p.X - markerprops.Radius, p.Y + markerprops.Radius));
                    break;
            }
        }


        /// <summary>
        /// Converts a pair of normalized fractions (u on the range axis, v on the value axis) into
        /// a device point inside bounds, whichever edges the two axes are attached to.
        /// </summary>
        protected Point getpointfromoffsets(double u, double v, Rect bounds, ChartAxis xaxis, ChartAxis yaxis)
        {
            Point ret = new Point();

            // An axis is treated as "vertical" here when it sits on the Top or Bottom edge. That
            // axis supplies the device X coordinate and the other axis supplies Y.
            bool xvertical = (xaxis.Orientation == ChartAxisOrientation.Top || xaxis.Orientation == ChartAxisOrientation.Bottom);
            bool yvertical = (yaxis.Orientation == ChartAxisOrientation.Top || yaxis.Orientation == ChartAxisOrientation.Bottom);

            // When both axes sit on horizontal edges, or both on vertical edges, no X/Y pair can
            // be formed, and every point comes back as (0,0).
            if (xvertical == yvertical)
            {
                return ret;
            }

            // Both axes are asked for a position along their own edge. Only the coordinate that
            // runs along each axis is used below.
            Point tmpx = xaxis.GetPointDevicePosition(u, bounds);
            Point tmpy = yaxis.GetPointDevicePosition(v, bounds);

            // For example, with the range axis on Bottom and the value axis on Left, X comes from
            // the range fraction and Y from the value fraction. With the range axis on Left, the
            // roles swap, so the data's X value is plotted vertically.
            ret.X = xvertical ? tmpx.X : tmpy.X;
            ret.Y = xvertical ? tmpy.Y : tmpx.Y;

            return ret;
        }
    }
}
