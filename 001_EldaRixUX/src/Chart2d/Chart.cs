/*
 * A WPF chart control that takes a chart area and four axes from its control template. It exposes
 * origin, view window, background and minimum axis sizes as dependency properties, and reports
 * which data position the mouse is over. OnApplyTemplate looks up the area part and hands it the
 * axis parts, so the control and the area refer to the same axis objects. Mouse enter and move
 * convert the pointer into series and value readings through the series and value axes, and raise
 * PropertyChanged only when a reading changes. Mouse leave clears every reading, and custom hit
 * testing lets the whole drawn extent react to the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Input;
using System.Xml.Linq;
namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// These names are the ones OnApplyTemplate looks up; a template with no ChartArea named
    /// PART_area leaves the axis fields unset, and a missing axis part becomes null.
    /// </summary>
    [TemplatePart(Name = "PART_leftaxis", Type = typeof(ChartAxis))]
    [TemplatePart(Name = "PART_topaxis", Type = typeof(ChartAxis))]
    [TemplatePart(Name = "PART_bottomaxis", Type = typeof(ChartAxis))]
    [TemplatePart(Name = "PART_area", Type = typeof(ChartArea))]
    [TemplatePart(Name = "PART_rightaxis", Type = typeof(ChartAxis))]
    public class Chart : ItemsControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to BottomLeft; AffectsMeasure means a new origin invalidates measure, so layout
        /// runs again rather than only a redraw.
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin",
            typeof(ChartAxisOrigin),
            typeof(Chart),
            new FrameworkPropertyMetadata(ChartAxisOrigin.BottomLeft, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Normalized position along the axis that defines the start of the viewed part of the data
        /// </summary>
        public static readonly DependencyProperty HorizontalViewStartProperty = DependencyProperty.Register("HorizontalViewStart",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Normalized position along the axis that defines the end of the viewed part of the data
        /// </summary>
        public static readonly DependencyProperty HorizontalViewEndProperty = DependencyProperty.Register("HorizontalViewEnd",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Normalized position along the axis that defines the start of the viewed part of the data
        /// </summary>
        public static readonly DependencyProperty VerticalViewStartProperty = DependencyProperty.Register("VerticalViewStart",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Normalized position along the axis that defines the end of the viewed part of the data
        /// </summary>
        public static readonly DependencyProperty VerticalViewEndProperty = DependencyProperty.Register("VerticalViewEnd",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to null, so the display area gets no background unless one is set; a change
        /// only triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty DisplayAreaBackgroundProperty = DependencyProperty.Register("DisplayAreaBackground",
            typeof(Brush),
            typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to 0, so no minimum applies until set; AffectsMeasure makes a change run layout
        /// again.
        /// </summary>
        public static readonly DependencyProperty MinVerticalAxisWidthProperty = DependencyProperty.Register("MinVerticalAxisWidth",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty MinHorizontalAxisHeightProperty = DependencyProperty.Register("MinHorizontalAxisHeight",
            typeof(double),
            typeof(Chart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Origin of chart
        /// </summary>
        [Category("Layout")]
        [Description("Origin of chart.")]
        public ChartAxisOrigin Origin
        {
            get
            {
                return (ChartAxisOrigin)GetValue(OriginProperty);
            }
            set
            {
                SetValue(OriginProperty, value);
            }
        }
        /// <summary>
        /// Normalized position along the axis that defines the start of the viewed part of the data
        /// </summary>
        [Category("View")]
        [Description("Normalized position along the Horizontal that defines the Start of the viewed part of the chart data.")]
        public double HorizontalViewStart
        {
            get
            {
                return (double)GetValue(HorizontalViewStartProperty);
            }
            set
            {
                SetValue(HorizontalViewStartProperty, value);
            }
        }

        /// <summary>
        /// Normalized position along the axis that defines the end of the viewed part of the data
        /// </summary>        
        [Category("View")]
        [Description("Normalized position along the Horizontal that defines the End of the viewed part of the chart data.")]
        public double HorizontalViewEnd
        {
            get
            {
                return (double)GetValue(HorizontalViewEndProperty);
            }
            set
            {
                SetValue(HorizontalViewEndProperty, value);
            }
        }

        /// <summary>
        /// Normalized position along the axis that defines the start of the viewed part of the data
        /// </summary>
        [Description("Normalized position along the Vertical that defines the Start of the viewed part of the chart data.")]
        [Category("View")]
        public double VerticalViewStart
        {
            get
            {
                return (double)GetValue(VerticalViewStartProperty);
            }
            set
            {
                SetValue(VerticalViewStartProperty, value);
            }
        }

        /// <summary>
        /// Normalized position along the axis that defines the end of the viewed part of the data
        /// </summary>
        [Description("Normalized position along the Vertical that defines the End of the viewed part of the chart data.")]
        [Category("View")]
        public double VerticalViewEnd
        {
            get
            {
                return (double)GetValue(VerticalViewEndProperty);
            }
            set
            {
                SetValue(VerticalViewEndProperty, value);
            }
        }

        /// <summary>
        /// Background of chart display area
        /// </summary>
        [Description("Background of chart display area.")]
        [Category("Appearance")]
        public Brush DisplayAreaBackground
        {
            get
            {
                return (Brush)GetValue(DisplayAreaBackgroundProperty);
            }
            set
            {
                SetValue(DisplayAreaBackgroundProperty, value);
            }
        }
        /// <summary>
        /// Goes through GetValue and SetValue so styles, bindings and template bindings can supply
        /// the value.
        /// </summary>
        public double MinVerticalAxisWidth
        {
            get
            {
                return (double)GetValue(MinVerticalAxisWidthProperty);
            }
            set
            {
                SetValue(MinVerticalAxisWidthProperty, value);
            }
        }

        public double MinHorizontalAxisHeight
        {
            get
            {
                return (double)GetValue(MinHorizontalAxisHeightProperty);
            }
            set
            {
                SetValue(MinHorizontalAxisHeightProperty, value);
            }
        }
        /// <summary>
        /// Reading under the mouse; stays null while m_seriesaxis is null or when the axis gives no
        /// value for the point, and is reset to null on mouse leave. The setters are protected, and
        /// changes are announced through PropertyChanged rather than a dependency property.
        /// </summary>
        public double? MouseOverSeries { get; protected set; }

        public double? MouseOverValue { get; protected set; }

        /// <summary>
        /// Text produced by the axis's default formatter for the matching numeric reading, null
        /// whenever that reading is null.
        /// </summary>
        public string MouseOverSeriesText { get; protected set; }

        public string MouseOverValueText { get; protected set; }

        /// <summary>
        /// Assigned in OnApplyTemplate; null if the template has no ChartArea named PART_area.
        /// </summary>
        protected ChartArea m_area;

        /// <summary>
        /// These refer to the same objects as the area's LeftAxis, TopAxis, RightAxis and
        /// BottomAxis properties.
        /// </summary>
        protected ChartAxis m_leftaxis;
        protected ChartAxis m_topaxis;
        protected ChartAxis m_rightaxis;
        protected ChartAxis m_bottomaxis;

        /// <summary>
        /// Axes that calculatemousevalue reads from; while either is null, its half of the
        /// calculation is skipped and the previous reading is kept.
        /// </summary>
        protected ChartAxis m_seriesaxis;
        protected ChartAxis m_valueaxis;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when something has subscribed; the name passed must match the
        /// property name for bindings to refresh.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Points the default style key at Chart so the theme style for this type supplies the
        /// template that holds the PART_ elements.
        /// </summary>
        static Chart()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }

        public override void OnApplyTemplate()
        {
            // The as cast yields null both when the part is missing and when it is not a
            // ChartArea.
            m_area = this.GetTemplateChild("PART_area") as ChartArea;
            if (m_area != null)
            {
                // The chained assignment gives the area its axis first, then stores the same
                // reference in the field.
                m_leftaxis = m_area.LeftAxis = this.GetTemplateChild("PART_leftaxis") as ChartAxis;
                m_topaxis = m_area.TopAxis = this.GetTemplateChild("PART_topaxis") as ChartAxis;
                m_rightaxis = m_area.RightAxis = this.GetTemplateChild("PART_rightaxis") as ChartAxis;
                m_bottomaxis = m_area.BottomAxis = this.GetTemplateChild("PART_bottomaxis") as ChartAxis;
            }
            base.OnApplyTemplate();

        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The readings are updated on entry as well as on move, so a binding shows a value
            // without waiting for the first move.
            calculatemousevalue(e);
            // The cross cursor is shown only when PropertyChanged has a subscriber.
            if (this.PropertyChanged != null)
            {
                this.Cursor = Cursors.Cross;
            }
            base.OnMouseEnter(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            calculatemousevalue(e);

            base.OnMouseMove(e);
        }
        /// <summary>
        /// Computes each reading in the axis's own coordinates, formats it, and notifies only if
        /// the number or its text differs from the previous reading.
        /// </summary>
        protected void calculatemousevalue(MouseEventArgs e)
        {
            double? oldvalue;
            string oldstring;
            if (m_seriesaxis != null)
            {
                oldvalue = this.MouseOverSeries;
                oldstring = this.MouseOverSeriesText;
                // GetPosition relative to the axis element gives coordinates in that axis's space,
                // which GetValueFromMousePosition works with.
                var p = e.GetPosition(m_seriesaxis);
                MouseOverSeries = m_seriesaxis.GetValueFromMousePosition(p.X, p.Y);
                if (MouseOverSeries != null)
                {
                    MouseOverSeriesText = m_seriesaxis.GetDefaultFormattedValue(MouseOverSeries.Value);
                }
                else
                {
                    MouseOverSeriesText = null;
                }
                // Lifted comparison on double?: null against null counts as equal, null against a
                // number as changed. For example, old 3.0 and new 3.0 with the same text raise
                // nothing, while old null and new 2.5 raise both notifications.
                if (this.MouseOverSeries != oldvalue || this.MouseOverSeriesText != oldstring)
                {
                    // Both names are raised together even if only the number or only the text
                    // changed.
                    NotifyPropertyChanged("MouseOverSeries");
                    NotifyPropertyChanged("MouseOverSeriesText");
                }
            }
            if (m_valueaxis != null)
            {
                oldvalue = this.MouseOverValue;
                oldstring = this.MouseOverValueText;
                
                var p = e.GetPosition(m_valueaxis);
                // Same steps as for the series axis, using the value axis's coordinates and
                // formatter.
                MouseOverValue = m_valueaxis.GetValueFromMousePosition(p.X, p.Y);
                if (MouseOverValue != null)
                {
                    MouseOverValueText = m_valueaxis.GetDefaultFormattedValue(MouseOverValue.Value);
                }
                else
                {
                    MouseOverValueText = null;
                }
                if (this.MouseOverValue != oldvalue || this.MouseOverValueText != oldstring)
                {
                    NotifyPropertyChanged("MouseOverValue");
                    NotifyPropertyChanged("MouseOverValueText");
                }
            }
        }

        /// <summary>
        /// Clears all four readings and raises all four notifications every time, even when they
        /// were already null.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            MouseOverSeries = null;
            MouseOverValue = null;
            MouseOverSeriesText = null;
            MouseOverValueText = null;
            NotifyPropertyChanged("MouseOverSeries");
            NotifyPropertyChanged("MouseOverValue");
            NotifyPropertyChanged("MouseOverSeriesText");
            NotifyPropertyChanged("MouseOverValueText");
            // Restores the arrow only under the same subscriber condition under which the cross
            // cursor was set on entry.
            if (this.PropertyChanged != null)
            {
                this.Cursor = Cursors.Arrow;
            }
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// A point anywhere inside the union of the descendants' bounds counts as a hit on this
        /// control, so the mouse handlers also fire over unpainted gaps in the drawn extent.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (VisualTreeHelper.GetDescendantBounds(this).Contains(hitTestParameters.HitPoint))
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            // A point outside that bounding rectangle produces no hit for this element.
            return null;
        }
    }
}
