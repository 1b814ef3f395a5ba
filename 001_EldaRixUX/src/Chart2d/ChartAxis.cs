using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Globalization;

namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// Base class of all Chart Axises, and simple numeric axis that displays ticks and a numeric label for each
    /// marker.
    /// </summary>
    public class ChartAxis : ChartEdge
    {
        /// <summary>
        /// The DP for the Origin property.
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin",
            typeof(ChartAxisOrigin), typeof(ChartAxis), new FrameworkPropertyMetadata(ChartAxisOrigin.BottomLeft,
            FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The Origin of the axis. This determines the location of the 0 tick. For all
        /// Left, Right, Bottom and Top axises, this is either BottomLeft or TopRight. For
        /// corner axises, both the horizontal and vertical axises must have a value of
        /// either TopLeft or BottomRight.
        /// </summary>
        [Category("Layout")]
        [Description("Origin of chart.")]
        public ChartAxisOrigin Origin
        {
            get { return (ChartAxisOrigin)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        /// <summary>
        /// The DP for the ViewStart.
        /// </summary>
        public static readonly DependencyProperty ViewStartProperty = DependencyProperty.Register("ViewStart",
            typeof(double), typeof(ChartAxis), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The ViewStart value. This is a real number between 0.0 and 1.0. By default
        /// an axis shows the full range of values, which is reflected in the default values
        /// of this property and its counterpart the ViewEnd. By changing these values
        /// you can re-range the axis to increase or decrease the zoom level of the
        /// graph.
        /// </summary>
        [Category("Data")]
        [Description("Start of viewed section of axis from 0 to 1.")]
        public double ViewStart
        {
            get { return (double)GetValue(ViewStartProperty); }
            set { SetValue(ViewStartProperty, value); }
        }

        /// <summary>
        /// The DP for the ViewEnd.
        /// </summary>
        public static readonly DependencyProperty ViewEndProperty = DependencyProperty.Register("ViewEnd",
            typeof(double), typeof(ChartAxis), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The ViewEnd value. This is a real number between 0.0 and 1.0. By default
        /// an axis shows the full range of values, which is reflected in the default values
        /// of this property and its counterpart the ViewStart. By changing these values
        /// you can re-range the axis to increase or decrease the zoom level of the
        /// graph.
        /// </summary>
        [Description("End of viewed section of axis from 0 to 1.")]
        [Category("Data")]
        public double ViewEnd
        {
            get { return (double)GetValue(ViewEndProperty); }
            set { SetValue(ViewEndProperty, value); }
        }

        /// <summary>
        /// The DP for the TickLineProperties.
        /// </summary>
        public static readonly DependencyProperty TickLinePropertiesProperty =
            DependencyProperty.Register("TickLineProperties", typeof(LineProperties), typeof(ChartAxis),
            new FrameworkPropertyMetadata(new LineProperties(), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Determines the properties of all tick lines that mark values on this axis.
        /// </summary>
        [Description("Properties of axis Tick marker lines.")]
        [Category("Appearance")]
        public LineProperties TickLineProperties
        {
            get { return (LineProperties)GetValue(TickLinePropertiesProperty); }
            set { SetValue(TickLinePropertiesProperty, value); }
        }

        /// <summary>
        /// The DP for the GridLinePropeties.
        /// </summary>
        public static readonly DependencyProperty GridLinePropertiesProperty =
            DependencyProperty.Register("GridLineProperties", typeof(LineProperties), typeof(ChartAxis),
            new FrameworkPropertyMetadata(new LineProperties(Brushes.Gray, 1.0, LineStyle.Dot),
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Determines the properties of all grid lines projected from tick marks on this axis.
        /// </summary>
        [Category("Appearance")]
        [Description("Properties of axis Grid-lines.")]
        public LineProperties GridLineProperties
        {
            get { return (LineProperties)GetValue(GridLinePropertiesProperty); }
            set { SetValue(GridLinePropertiesProperty, value); }
        }

        /// <summary>
        /// The DP for the GridLineLength.
        /// </summary>
        public static readonly DependencyProperty GridLineLengthProperty =
            DependencyProperty.Register("GridLineLength", typeof(double), typeof(ChartAxis),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The length in device units of the grid lines projected from the axis ticks. This length
        /// is measured from the axis base-line.
        /// </summary>
        [Description("Length of axis grid line as projected from the axis base-line.")]
        [Category("Appearance")]
        public double GridLineLength
        {
            get { return (double)GetValue(GridLineLengthProperty); }
            set { SetValue(GridLineLengthProperty, value); }
        }

        /// <summary>
        /// The DP for the TickLinePosition.
        /// </summary>
        public static readonly DependencyProperty TickLinePositionProperty =
            DependencyProperty.Register("TickLinePosition", typeof(ChartAxisTickLinePosition), typeof(ChartAxis),
            new FrameworkPropertyMetadata(ChartAxisTickLinePosition.Centred, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The position of the tick line compared to the base line of the axis. The default
        /// is to draw the tick line so that it is centred on the base line of the axis.
        /// Alternatively it may be drawn so that it resides fully to one side of the
        /// base-line, either to the label side or to the graph side.
        /// </summary>
        [Description("Position of tick lines relative to the base-line of the axis.")]
        [Category("Appearance")]
        public ChartAxisTickLinePosition TickLinePosition
        {
            get { return (ChartAxisTickLinePosition)GetValue(TickLinePositionProperty); }
            set { SetValue(TickLinePositionProperty, value); }
        }

        /// <summary>
        /// The DP for the TickLength.
        /// </summary>
        public static readonly DependencyProperty TickLengthProperty =
            DependencyProperty.Register("TickLength", typeof(double), typeof(ChartAxis),
            new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The Length of the tick marker lines drawn on the axis. For Region axises this
        /// property determines how far the tick line will overhang the labeled area of the
        /// axis.
        /// </summary>
        [Description("Length of tick marker lines, or for region axises, the overhang of the tick line from the label area.")]
        [Category("Appearance")]
        public double TickLength
        {
            get { return (double)GetValue(TickLengthProperty); }
            set { SetValue(TickLengthProperty, value); }
        }

        /// <summary>
        /// The DP for the ShowGridlines.
        /// </summary>
        public static readonly DependencyProperty ShowGridLinesProperty =
            DependencyProperty.Register("ShowGridLines",
            typeof(bool), typeof(Chart),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Determines if grid-lines should be projected from tick lines on this axis.
        /// </summary>
        [Category("Appearance")]
        [Description("True if grid-lines should be projected from the ticks on this axis.")]
        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        /// <summary>
        /// The DP for the LabelFontProperties.
        /// </summary>
        public static readonly DependencyProperty LabelFontPropertiesProperty =
            DependencyProperty.Register("LabelFontProperties", typeof(FontProperties), typeof(ChartAxis),
            new FrameworkPropertyMetadata(new FontProperties(),FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The FontProperties to use to label the data on this axis.
        /// </summary>
        [Description("The properties of the font for labelling data on the axis.")]
        [Category("Appearance")]
        public FontProperties LabelFontProperties
        {
            get { return (FontProperties)GetValue(LabelFontPropertiesProperty); }
            set { SetValue(LabelFontPropertiesProperty, value); }
        }

        /// <summary>
        /// The default DP for the LabelGap.
        /// </summary>
        public static readonly DependencyProperty LabelGapProperty =
            DependencyProperty.Register("LabelGap", typeof(double), typeof(ChartAxis),
            new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The gap between the axis labels and the tick lines pointing to them, or for Region Axises,
        /// a margin around the labels.
        /// </summary>
        [Category("Appearance")]
        [Description("Gap between the end of ticks on the axis and the axis labels, or for region axises, the margin around the label.")]
        public double LabelGap
        {
            get { return (double)GetValue(LabelGapProperty); }
            set { SetValue(LabelGapProperty, value); }
        }

        /// <summary>
        /// The default DP for the LabelRotation.
        /// </summary>
        public static readonly DependencyProperty LabelRotationProperty =
            DependencyProperty.Register("LabelRotation", typeof(double), typeof(ChartAxis),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The rotation in degrees to be applied to the text during rendering.
        /// </summary>
        [Description("Rotation angle in degrees to apply to label text.")]
        [Category("Appearance")]
        public double LabelRotation
        {
            get { return (double)GetValue(LabelRotationProperty); }
            set { SetValue(LabelRotationProperty, value); }
        }

        /// <summary>
        /// The largest size of all the labels in this axis.
        /// </summary>
        protected Size m_largestlabelsize = new Size();

        /// <summary>
        /// The combined size of all the labels in this axis.
        /// </summary>
        protected Size m_alllabelssize = new Size();

        /// <summary>
        /// Construct an instance of a number/value axis.
        /// </summary>
        public ChartAxis()
        {
        }

        /// <summary>
        /// This is the count of all the tick points on the axis. It is overriden by axises to
        /// indicate more specific things about what is being plotted - i.e. the axis scale
        /// or the number of sample periods along it.
        /// </summary>
        public virtual int TickPointCount
        {
            // This count drives both the tick loop in OnRender and the spacing in
            // GetTickPointAxisPosition. A value of 1 makes that spacing divide by zero.
            get { return 10; }
        }

        /// <summary>
        /// An axis is marked off into tick points that are completly dependant on the axis type
        /// and the parent graph. These are ususally common to both axises. The tick spacing is
        /// reported as a value between 0.0 and 1.0.
        /// </summary>
        /// <param name="n">This is the value of the tick we are getting the position for.</param>
        /// <returns>The parametric position of this tick on the axis length from 0.0 to 1.0</returns>
        public virtual double GetTickPointAxisPosition(int n)
        {
            // This spreads ticks evenly with the first at 0.0 and the last at 1.0. For example,
            // with 10 ticks, tick 3 is at 3/9 = 0.333.
            return n / (TickPointCount - 1.0);
        }

        /// <summary>
        /// This reports the viewed position of the tick along its axis. The visible
        /// position between ViewStart and viewEnd is reported as a value from 0.0 to 1.0.
        /// Ticks can be outside this range and are clipped in that case.
        /// </summary>
        /// <param name="n">The value of the tick we are measuring</param>
        /// <returns>0.0 to 1.0 for a position on the axis.</returns>
        public double GetTickPointViewPosition(int n)
        {
            double u = GetTickPointAxisPosition(n);
            // This maps the axis position into the visible window, so values outside 0 to 1 are
            // off-screen. For example, tick 3 of 10 is at 3/9 = 0.333. With ViewStart 0.25 and
            // ViewEnd 0.75 that becomes (0.333 - 0.25) / 0.5 = 0.167. If ViewEnd equals ViewStart
            // the result is infinite or NaN.
            return (u - ViewStart) / (ViewEnd - ViewStart);
        }

        /// <summary>
        /// This function is used to determine the position of a point in device
        /// space, given the device sized bounds of the output surface, and the
        /// axis origin. All ticks and grid lines are positioned e measured using
        /// this function.
        /// </summary>
        /// <param name="v">Value of v on axis where 0 is axis origin and 1 on the axis end</param>
        /// <param name="bounds">The available area for the chart</param>
        /// <returns>Position on chart for ticks and gridlines along the axis.</returns>
        public Point GetPointDevicePosition(double v,Rect bounds)
        {
            switch (Orientation)
            {
                case ChartAxisOrientation.Left:
                    // For a vertical axis, BottomRight is treated like BottomLeft and v grows
                    // upward from the bottom edge. For example, with a height of 200, v = 0.25
                    // gives y = 200 - 50 = 150. The other origins measure v downward from y = 0.
                    if (Origin == ChartAxisOrigin.BottomLeft || Origin == ChartAxisOrigin.BottomRight)
                    {
                        // Left axes use their right edge, which is the edge next to the graph.
                        // Right axes use their left edge.
                        return new Point(bounds.Right, bounds.Bottom - bounds.Height * v);
                    }
                    else
                    {
                        // This measures from y = 0 rather than from bounds.Top, which is the same
                        // thing for the zero-based rectangle that OnRender passes in.
                        return new Point(bounds.Right, bounds.Height * v);
                    }
                case ChartAxisOrientation.Top:
                    // For a horizontal axis, TopLeft is treated like BottomLeft and v grows to the
                    // right. Right-hand origins measure v leftward from the right edge.
                    if (Origin == ChartAxisOrigin.BottomLeft || Origin == ChartAxisOrigin.TopLeft)
                    {
                        return new Point(bounds.Width * v, bounds.Bottom);
                    }
                    else
                    {
                        return new Point(bounds.Right - bounds.Width * v, bounds.Bottom);
                    }
                case ChartAxisOrientation.Right:
                    if (Origin == ChartAxisOrigin.BottomLeft || Origin == ChartAxisOrigin.BottomRight)
                    {
                        return new Point(bounds.Left, bounds.Bottom - bounds.Height * v);
                    }
                    else
                    {
                        return new Point(bounds.Left, bounds.Height * v);
                    }
                // The default branch handles Bottom, placing points on the top edge, which is the
                // side facing the graph.
                default:
                    if (Origin == ChartAxisOrigin.BottomLeft || Origin == ChartAxisOrigin.TopLeft)
                    {
                        return new Point(bounds.Width * v, bounds.Top);
                    }
                    else
                    {
                        return new Point(bounds.Right - bounds.Width * v, bounds.Top);
                    }
            }
        
        }

        /// <summary>
        /// This function is used to determine the position of a tick in device
        /// space, given the device sized bounds of the output surface.
        /// </summary>
        /// <param name="n">The plot data value</param>
        /// <param name="bounds">The available area for the chart</param>
        /// <returns></returns>
        public Point GetTickPointDevicePosition(int n,Rect bounds)
        {
            return GetPointDevicePosition(GetTickPointViewPosition(n), bounds);
        }

        /// <summary>
        /// This is the overall count of data points that will be labelled along this
        /// axis. Typically it has a value of n+1 where n is the series points count, and
        /// so the number of labels is one larger than their division into section
        /// allows.
        /// </summary>
        public virtual int LabelledValueCount
        {
            // This sets how many labels are measured and drawn, as well as their spacing. Below 1,
            // dobasemeasure skips label sizing.
            get { return 10; }
        }

        /// <summary>
        /// A Label is printed for one of the axis values, and is placed overtop of one of
        /// the tick points, with both having the same position. The label for a given tick
        /// is often not the same as the index on the tick, and this method allows you to
        /// modify that slightly so that the label is aligned on a particular value. This
        /// provides a level of flexibility that helps you avoid the situation where
        /// labels are not properly aligned with ticks because of rounding errors.
        /// </summary>
        /// <param name="n">Plot data series point index</param>
        /// <returns>The index of the tick that this label is for.</returns>
        public virtual int GetLabelIndexForTick(int n)
        {
            return n;
        }

        /// <summary>
        /// This method determined the mid-point of a given label between 0 and 1.
        /// </summary>
        /// <param name="n">The label index</param>
        /// <returns>The position of its text on its axis between 0.0 and 1.0</returns>
        public virtual double GetLabelMidPointAxisPosition(int n)
        {
            // Labels are spaced the same way as ticks, with label 0 at 0.0 and the last at 1.0.
            // For example, with 10 labels, label 9 is at 9/9 = 1.0.
            return n / (LabelledValueCount - 1.0);
        }

        /// <summary>
        /// This method determined the mid-point of a given label in clipped, 0 to 1 device space.
        /// </summary>
        /// <param name="n">The label index</param>
        /// <returns>The position of its label</returns>
        public double GetLabelMidPointViewPosition(int n)
        {
            double u = GetLabelMidPointAxisPosition(n);
            return (u - ViewStart) / (ViewEnd - ViewStart);
        }

        /// <summary>
        /// This determines the label's mid-point position in device space terms 
        /// by composing the GetLabelMidPointViewPosition and GetPointDevicePositionMethods
        /// </summary>
        /// <param name="n"></param>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public Point GetLabelMidPointDevicePosition(int n,Rect bounds)
        {
            return GetPointDevicePosition(GetLabelMidPointViewPosition(n),bounds);
        }

        /// <summary>
        /// This is the text for the axis, given a particular label index. For this class
        /// we simply print the numerical value rounded to the nearest integer. Other types
        /// of labels would have this overriden to function differently.
        /// </summary>
        /// <param name="n">Label index</param>
        /// <returns>Text to be placed next to tick at this index</returns>
        public virtual string GetLabel(int n)
        {
            // For example, label index 3 gives "3000". The text is built with the current culture.
            return (n * 1000).ToString();
        }

        /// <summary>
        /// This functionality allows axises to hide specific labels overriding the outcome
        /// of the GetLabel method.
        /// </summary>
        /// <param name="n">The label index</param>
        /// <returns>true - Label text should be drawn</returns>
        public virtual bool IsLabelShown(int n)
        {
            return true;
        }

        /// <summary>
        /// This method returns a custom set of line properties to render a grid line. This can be used
        /// to have grid lines of different styles along the axis.
        /// </summary>
        /// <param name="n">Label index or axis point index</param>
        /// <returns>The properties to use (optionally) to draw a grid line for a tick</returns>
        public virtual LineProperties GetGridLinePropertiesForTick(int n)
        {
            return GridLineProperties;
        }

        /// <summary>
        /// The ClipStatus enumeration lists additional options to the LANVATO Rect clipping
        /// class to allow it to be used to determine the relationship between a pair of
        /// ticks and the visible region of the axis.
        /// </summary>
        public enum ChartAxisClipStatus
        {
            Before,
            In,
            After,
            Overlaps,
            Spans
        }

        /// <summary>
        /// This function determines the clip status along the axis for a pair of 0 to 1
        /// parameters representing positions along the axis. The outcome may be any
        /// one of the ChartAxisClipStatus enumeration values.
        /// </summary>
        /// <param name="u1">A position on the axis</param>
        /// <param name="u2">A second position on the axis</param>
        /// <returns>The clip status - see above</returns>
        public ChartAxisClipStatus GetViewClipStatus(double u1, double u2)
        {
            // Taking the min and max lets a reversed view, where ViewEnd is below ViewStart, be
            // classified the same way. Values equal to a view limit count as inside. For example,
            // with a view of 0.2 to 0.6, the pair 0.1 and 0.4 gives Overlaps, and 0.1 and 0.7
            // gives Spans.
            double viewmin = Math.Min(ViewStart, ViewEnd);
            double viewmax = Math.Max(ViewStart, ViewEnd);
            if (u1 < viewmin && u2 < viewmin)
            {
                return ChartAxisClipStatus.Before;
            }
            else if (u1 > viewmax && u2 > viewmax)
            {
                return ChartAxisClipStatus.After;
            }
            else if ((u1 < viewmin && u2 > viewmax) || (u2 < viewmin && u1 > viewmax))
            {
                return ChartAxisClipStatus.Spans;
            }
            else if (u1 < viewmin || u2 < viewmin || u1 > viewmax || u2 > viewmax)
            {
                return ChartAxisClipStatus.Overlaps;
            }
            else
            {
                return ChartAxisClipStatus.In;
            }
        }

        /// <summary>
        /// All axises with the exception of Bar charts use a numerical value, defined in commonly
        /// used units (i.e. Hz for frequency) to set values on their axises, and then normalise them
        /// to 0.0 to 1.0. The normalised view coordinates are then a linear interpolation between
        /// the ViewStart and ViewEnd values on that axis. For standard axises this simply relates
        /// the value by factors of 1000 to the KHz and then the range. Series axises override this
        /// method, in order to return a different value.
        /// </summary>
        /// <param name="value">Series magnitude data independent axis</param>
        /// <returns>Value between 0.0 and 1.0</returns>
        public virtual double GetAxisValueOffset(double value)
        {
            // For example, a value of 4500 gives p = 0.5, which becomes 0.5 in the full view. With
            // ViewStart 0.25 and ViewEnd 0.75 it also maps to 0.5.
            double p = value/9000;
            return (p - ViewStart) / (ViewEnd - ViewStart);
        }

        /// <summary>
        /// As ChartAxis is not a true class, it needs its own layout code, shared by the normal
        /// and virtual MeasureOverride methods.
        /// </summary>
        /// <param name="constraint">Available total space</param>
        /// <returns>Prefered space</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Derived classes can call dobasemeasure directly to reuse this sizing.
            return dobasemeasure(constraint);
        }

        /// <summary>
        /// Measure override, represented as a function to allow it to be called in deriviate classes.
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected Size dobasemeasure(Size constraint)
        {
            // Find the largest half line plus half our tick length. We are going to extend our
            // size beyond the height and width of the label areas if the line or ticks need to.
            double mindim = 0.0;
            Size desired = new Size();
            if (BaseLineProperties != null)
            {
                mindim = BaseLineProperties.Width / 2.0;
            }
            switch (Orientation)
            {
                case ChartAxisOrientation.Left:
                case ChartAxisOrientation.Right:
                    double tlw = 0.0;
                    // Only the part of the tick on the label side occupies this element's own
                    // area. GraphSide adds nothing, so the half base-line width alone sets the
                    // minimum. For example, TickLength 8 centred gives 4, and a base line of width
                    // 2 gives 1, so 4 is used.
                    switch (TickLinePosition)
                    {
                        case ChartAxisTickLinePosition.Centred:
                            tlw = TickLength / 2.0;
                            break;
                        case ChartAxisTickLinePosition.LabelSide:
                            tlw = TickLength;
                            break;
                    }
                    desired.Width += Math.Max(mindim, tlw);
                    break;
                default:
                    // tlw is still in scope from the Left/Right section because all switch
                    // sections share one block. It must be reset here because that section's
                    // assignment did not run.
                    tlw = 0.0;
                    switch (TickLinePosition)
                    {
                        case ChartAxisTickLinePosition.Centred:
                            tlw = TickLength / 2.0;
                            break;
                        case ChartAxisTickLinePosition.LabelSide:
                            tlw = TickLength;
                            break;
                    }
                    desired.Height += Math.Max(mindim, tlw);
                    break;
            }

            // Do nothing if our FontProperties are unset - indicating custom handling of text
            if (LabelFontProperties == null || LabelledValueCount < 1)
            {
                // MinWidth and MinHeight act only as lower limits. The measured size can grow past
                // them but never falls below.
                desired.Width = Math.Max(MinWidth, desired.Width);
                desired.Height = Math.Max(MinHeight, desired.Height);
                return desired;
            }
            // Get the number of labels we need to print
            int n = LabelledValueCount;

            // Iterate all labels iterate and find the biggest label size so that we can insure
            // our chart has room to print that label.
            Size s = new Size();
            // The weight and stretch are default-constructed here exactly as in OnRender. If they
            // differ, the measured label sizes no longer match the drawn ones.
            Typeface i = new Typeface(LabelFontProperties.Family,
                LabelFontProperties.Style, new FontWeight(), new FontStretch());
            double lw = 0.0;
            for (int t = 0; t < n; t++)
            {
                string l = GetLabel(t);
                if (!string.IsNullOrEmpty(l))
                {
                    FormattedText u = new FormattedText(l, CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, i, LabelFontProperties.Size, LabelFontProperties.Fill);
                    Point o;
                    if (LabelRotation != 0.0)
                    {
                        RotateTransform m = new RotateTransform(LabelRotation);
                        Rect q = new Rect(0.0, 0.0, u.Width, u.Height);
                        // TransformBounds gives the axis-aligned box around the rotated text. For
                        // example, a 40 by 10 label turned 90 degrees measures 10 by 40, and at 45
                        // degrees about 35.4 by 35.4.
                        Rect p = m.TransformBounds(q);
                        o = new Point(p.Width, p.Height);
                    }
                    else
                    {
                        o = new Point(u.Width, u.Height);
                    }
                    if (Orientation == ChartAxisOrientation.Left || Orientation == ChartAxisOrientation.Right)
                    {
                        // lw adds up each label's extent along the axis, while s keeps the largest
                        // extent in each direction. Empty labels are skipped and add nothing.
                        lw += o.Y;
                    }
                    else
                    {
                        lw += o.X;
                    }
                    s.Width = Math.Max(o.X, s.Width);
                    s.Height = Math.Max(o.Y, s.Height);
                }
            }
            m_largestlabelsize = s;
            if (Orientation == ChartAxisOrientation.Left || Orientation == ChartAxisOrientation.Right)
            {
                // The combined length along the axis is the sum of the label extents plus one
                // LabelGap between each neighbouring pair. For example, 10 labels 12 high with a
                // gap of 5 give 120 + 9 * 5 = 165.
                m_alllabelssize = new Size(s.Width, lw + LabelGap * (LabelledValueCount - 1));
                // Across the axis the element needs the tick overhang and base line already
                // counted, plus the gap and the widest label. On horizontal axes the tallest label
                // is used.
                desired.Width += LabelGap + s.Width;
            }
            else
            {
                m_alllabelssize = new Size(lw + LabelGap * (LabelledValueCount - 1), s.Height);
                desired.Height += LabelGap + s.Height;
            }
            desired.Width = Math.Max(MinWidth, desired.Width);
            desired.Height = Math.Max(MinHeight, desired.Height);
            return desired;
        }

        /// <summary>
        /// OnRender is used to draw the back-line, the tick lines and the labels.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // All positions are worked out in this element's own coordinates, starting at 0,0.
            Rect rtemp = new Rect(0, 0, ActualWidth, ActualHeight);

            // Get our nice mnemonics for each edge ( can mean different things on
            // the vertical and horizontal axises, but that is the beauty of it.)
            double l = rtemp.Left;
            double t;
            double r = rtemp.Right;
            t = rtemp.Top;
            double b = rtemp.Bottom;

            // Draw the base-line
            if (BaseLineProperties != null)
            {
                Pen defaultpen = BaseLineProperties.DrawingPen;
                // The base line runs along the edge that faces the graph, which is the same edge
                // GetPointDevicePosition puts the ticks on.
                switch (Orientation)
                {
                    case ChartAxisOrientation.Left:
                        drawingContext.DrawLine(defaultpen, new Point(r, t), new Point(r, b));
                        break;
                    case ChartAxisOrientation.Top:
                        drawingContext.DrawLine(defaultpen, new Point(l, b), new Point(r, b));
                        break;
                    case ChartAxisOrientation.Right:
                        drawingContext.DrawLine(defaultpen, new Point(l, t), new Point(l, b));
                        break;
                    case ChartAxisOrientation.Bottom:
                        drawingContext.DrawLine(defaultpen, new Point(l, t), new Point(r, t));
                        break;
                }
            }

            // Draw the ticks and grid lines
            int n = TickPointCount;
            Pen tickpen = null, gridlinepen = null;
            if (TickLineProperties != null)
            {
                tickpen = TickLineProperties.DrawingPen;
            }
            if (GridLineProperties != null)
            {
                gridlinepen = GridLineProperties.DrawingPen;
            }
            for (int i = 0; i < n; i++)
            {
                // Is this tick in the visible section of the axis?
                double d = GetTickPointViewPosition(i);
                // Comparisons with NaN are false, so a zero-width view draws no ticks. Ticks that
                // fall exactly on a view limit are still drawn.
                if (d >= 0 && d <= 1)
                {
                    // It is OK to draw it.
                    Point p = GetPointDevicePosition(d, rtemp);

                    // Draw the tick triple, the tick crossline, and the gridline if
                    // specified.
                    if (TickLineProperties != null)
                    {
                        // drawtick is only reached when TickLineProperties is set, so tickpen here
                        // came from it. The grid pen may be null, and then drawtick skips the grid
                        // line.
                        drawtick(drawingContext, tickpen, p, gridlinepen);
                    }
                }
            }

            // Draw the labels:
            n = LabelledValueCount;
            if (LabelFontProperties != null)
            {
                Typeface textface = new Typeface(LabelFontProperties.Family,
                    LabelFontProperties.Style, new FontWeight(), new FontStretch());

                // This is how far the tick reaches out on the label side of the base line: nothing
                // for GraphSide, all of TickLength for LabelSide and half of it when centred. It
                // must match tlw in dobasemeasure, or labels are placed outside the space that was
                // measured for them.
                double directionSign;
                switch (TickLinePosition)
                {
                    case ChartAxisTickLinePosition.GraphSide:
                        directionSign = 0.0; // Not required
                        break;
                    case ChartAxisTickLinePosition.LabelSide:
                        directionSign = TickLength;
                        break;
                    default:
                        directionSign = TickLength/2;
                        break;
                };

                // For each label 
                for(int i = 0; i < n; i++)
                {
                    string labelText = GetLabel(i);
                    // A label is drawn only if it has text and IsLabelShown allows it. A hidden
                    // label still reserved space in dobasemeasure, because measuring only skips
                    // empty text.
                    if (!string.IsNullOrEmpty(labelText) && IsLabelShown(i))
                    {
                        // Is the label mid-point in the visible section of the axis
                        double d = GetLabelMidPointViewPosition(i);
                        // Only the label mid-point is tested. A label whose centre is inside the
                        // view is drawn whole, even if its text runs past the end of the axis.
                        if (d >= 0.0 && d <= 1.0)
                        {
                            // It is OK to draw the text but where do we draw it.
                            Point p = GetPointDevicePosition(d, rtemp);

                            // Get a freshly constructed format text object
                            FormattedText thetext = new FormattedText(labelText, System.Globalization.CultureInfo.CurrentCulture,
                                System.Windows.FlowDirection.LeftToRight, textface, LabelFontProperties.Size, LabelFontProperties.Fill);

                            double labelwidth, labelheight;
                            RotateTransform rt = null;
                            // Create an initialise a rotate transform if required
                            if (LabelRotation != 0.0)
                            {
                                rt = new RotateTransform(LabelRotation);
                                Rect pretransrect = new Rect(0, 0, thetext.Width, thetext.Height);
                                Rect postransrect = rt.TransformBounds(pretransrect);
                                labelwidth = postransrect.Width;
                                labelheight = postransrect.Height;
                            }
                            else
                            {
                                // Label size off the formattedtext
                                labelwidth = thetext.Width;
                                labelheight = thetext.Height;
                            }
                            double labelhw = labelwidth / 2;
                            double labelhh = labelheight / 2;
                            
                            // Calc the total correction
                            double offx, offy;
                            switch(Orientation)
                            {
                                case ChartAxisOrientation.Left:
                                    // Label centre is one gap to left of our tick offset
                                    offx = -(directionSign + LabelGap + labelhw);
                                    offy = 0;
                                    break;
                                case ChartAxisOrientation.Top:
                                    offx = 0;
                                    offy = -(directionSign + LabelGap + labelhh);
                                    break;
                                case ChartAxisOrientation.Right:
                                    offx = directionSign + LabelGap + labelhw;
                                    offy = 0;
                                    break;
                                default:
                                    // A Bottom axis pushes its labels down, below the tick
                                    // overhang and the gap.
                                    offx = 0;
                                    offy = directionSign + LabelGap + labelhh;
                                    break;
                            };

                            // Label centre:
                            Point start = new Point(p.X + offx, p.Y + offy);
                            // DrawText takes the top-left corner of the unrotated text, so this
                            // uses the plain text size even when rotated. The rotation is then
                            // applied about the label centre, so the rotated label stays centred
                            // on start.
                            Point dr = new Point(start.X - thetext.Width / 2 - 0.5,
                                start.Y - thetext.Height / 2 - 0.5);
                            // Every PushTransform must be matched by the Pop below. Both are
                            // guarded by the same test, and rt is only non-null when LabelRotation
                            // is not zero.
                            if (LabelRotation != 0.0)
                            {
                                // Rotating about the label centre keeps the label's mid-point
                                // where the offsets above put it.
                                rt.CenterX = start.X;
                                rt.CenterY = start.Y;
                                drawingContext.PushTransform(rt);
                            }
                            drawingContext.DrawText(thetext, dr);
                            if (LabelRotation != 0.0)
                            {
                                drawingContext.Pop();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This renders a tick marker.
        /// </summary>
        /// <param name="drawingContext"></param>
        /// <param name="tickpen"></param>
        /// <param name="p"></param>
        protected void drawtick(DrawingContext drawingContext, Pen tickpen, Point p, Pen gridlinepen)
        {
            // End of grid line in axis plot direction
            Point we, te1, te2;
            switch (Orientation)
            {
                case ChartAxisOrientation.Left:
                    // Determine the end of the grid-line
                    we = new Point(p.X + GridLineLength, p.Y);

                    // Equally distributed tick left, centre and right
                    switch (TickLinePosition)
                    {
                        // LabelSide ticks point away from the graph and GraphSide ticks point into
                        // it. On a Left axis that means -X for LabelSide and +X for GraphSide. The
                        // Right and Bottom cases mirror this.
                        case ChartAxisTickLinePosition.LabelSide:
                            te1 = new Point(p.X - TickLength, p.Y);
                            te2 = p;
                            break;
                        case ChartAxisTickLinePosition.GraphSide:
                            te1 = p;
                            te2 = new Point(p.X + TickLength, p.Y);
                            break;
                        default:
                            te1 = new Point(p.X - TickLength / 2.0, p.Y);
                            te2 = new Point(p.X + TickLength / 2.0, p.Y);
                            break;
                    }
                    break;
                case ChartAxisOrientation.Top:
                    // Determine the end of the grid-line
                    we = new Point(p.X, p.Y + GridLineLength);

                    // Equally distributed tick left, centre and right
                    switch (TickLinePosition)
                    {
                        case ChartAxisTickLinePosition.LabelSide:
                            te1 = new Point(p.X, p.Y - TickLength);
                            te2 = p;
                            break;
                        case ChartAxisTickLinePosition.GraphSide:
                            te1 = p;
                            te2 = new Point(p.X, p.Y + TickLength);
                            break;
                        default:
                            te1 = new Point(p.X, p.Y - TickLength / 2.0);
                            te2 = new Point(p.X, p.Y + TickLength / 2.0);
                            break;
                    }
                    break;
                case ChartAxisOrientation.Right:
                    // Determine the end of the grid-line
                    we = new Point(p.X - GridLineLength, p.Y);

                    // Equally distributed tick left, centre and right
                    switch (TickLinePosition)
                    {
                        case ChartAxisTickLinePosition.LabelSide:
                            te1 = p;
                            te2 = new Point(p.X + TickLength, p.Y);
                            break;
                        case ChartAxisTickLinePosition.GraphSide:
                            te1 = new Point(p.X - TickLength, p.Y);
                            te2 = p;
                            break;
                        default:
                            te1 = new Point(p.X - TickLength / 2.0, p.Y);
                            te2 = new Point(p.X + TickLength / 2.0, p.Y);
                            break;
                    }
                    break;
                default:
                    // Determine the end of the grid-line
                    we = new Point(p.X, p.Y - GridLineLength);
                    switch (TickLinePosition)
                    {
                        case ChartAxisTickLinePosition.LabelSide:
                            te1 = p;
                            te2 = new Point(p.X, p.Y + TickLength);
                            break;
                        case ChartAxisTickLinePosition.GraphSide:
                            te1 = new Point(p.X, p.Y - TickLength);
                            te2 = p;
                            break;
                        default:
                            te1 = new Point(p.X, p.Y - TickLength / 2.0);
                            te2 = new Point(p.X, p.Y + TickLength / 2.0);
                            break;
                    }
                    break;

            }

            // Draw the grid-line
            if (gridlinepen != null && GridLineLength!=0)
            {
                drawingContext.DrawLine(gridlinepen, p, we);
            }
            // Draw the ticks
            drawingContext.DrawLine(tickpen, te1, te2);

        }

        /// <summary>
        /// This method processes a Mouse position on the cursor and returns a nullable
        /// number representing the value on the graph at that position. Here the base
        /// implementation returns null, but this may be overridden so that it returns a
        /// real value on a axis that uses real numbers for its axis values. The LANVATO
        /// Chart system provides a standard implementation for this in the
        /// Chart2dSeriesAxis as well.
        /// </summary>
        /// <param name="x">Device position position</param>
        /// <param name="y">Device position position</param>
        /// <returns>Null or a mouse value on the axis, depending on implementation.</returns>
        /// <remarks>The Chart2dSeriesAxis provides a useful default implementation of this method</remarks>
        public virtual double? GetValueFromMousePosition(double x, double y)
        {
            return null;
        }

        /// <summary>
        /// This provides a default string for reporting the value of the axis.
        /// This is used in things like drawing cross-hairs and the sonar-range lines.
        /// This implementation just reports the value to two decimal places. It is
        /// overriden in Chart2dSeriesAxis to provide an implementation that reports
        /// the value as a number, but this method can be extended to output a string
        /// which represents the value in more specific/custom units if required.
        /// </summary>
        /// <param name="value">Value to be reported as a string</param>
        /// <returns>Formatted number String (here with two decimal places)</returns>
        public virtual string GetDefaultFormattedValue(double value)
        {
            // "F" with no precision uses the current culture's NumberDecimalDigits. Under en-US,
            // for example, 3.14159 gives "3.14".
            return String.Format("{0:F}",value);
        }
    }
}
