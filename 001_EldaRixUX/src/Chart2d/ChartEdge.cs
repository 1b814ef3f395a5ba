/*
 * Draws one straight base line along an edge of the control. Orientation picks the edge and
 * BaseLineProperties supplies the pen. Both are dependency properties that OnRender reads on every
 * pass. Changing Orientation triggers a new measure pass, and changing BaseLineProperties triggers
 * a re-render.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.Chart2d
{
    public class ChartEdge : System.Windows.Controls.Control
    {
        /// <summary>
        /// Defines the "Orientation" property, which controls whether the specific axis is going to be left, right aligned
        /// top or bottom aligned.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty
                 = DependencyProperty.Register("Orientation",
                                               typeof(ChartAxisOrientation),
                                               typeof(ChartEdge),
                                               new FrameworkPropertyMetadata(ChartAxisOrientation.Bottom,
                                               FrameworkPropertyMetadataOptions.AffectsMeasure));


        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Orientation of axis.")]
        public ChartAxisOrientation Orientation
        {
            get { return (ChartAxisOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        /// <summary>
        /// THis property is an encapsulation of a bunch of properties that relate to the drawing of a line, its
        /// thickness, color and it's style.
        /// </summary>
        public static readonly DependencyProperty BaseLinePropertiesProperty
                 = DependencyProperty.Register("BaseLineProperties",
                                               typeof(LineProperties),
                                               typeof(ChartEdge),
                                               new FrameworkPropertyMetadata(new LineProperties(),
                                               FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The default LineProperties is created once in the registration metadata, so every
        /// ChartEdge that does not set its own value shares that same default instance.
        /// </summary>
        [System.ComponentModel.Category("Appearance"), System.ComponentModel.Description("Properties of axis Base-line.")]
        public LineProperties BaseLineProperties
        {
            get { return (LineProperties)GetValue(BaseLinePropertiesProperty); }
            set { SetValue(BaseLinePropertiesProperty, value); }
        }






        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // Bounds use the control's rendered size in local coordinates, so the line always sits
            // exactly on the control's own border. For example, a 40x300 edge gives l=0, r=40,
            // t=0, b=300.
            Rect bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            double l = bounds.Left;
            double r = bounds.Right;
            double t = bounds.Top;
            double b = bounds.Bottom;

            // If BaseLineProperties is null, nothing is drawn at all.
            if (BaseLineProperties != null)
            {
                System.Windows.Media.Pen p = BaseLineProperties.DrawingPen;

                // Each orientation draws on the opposite side of the control: Left uses the right
                // edge, Top the bottom, Right the left and Bottom the top. An Orientation value
                // outside these four cases draws nothing.
                switch (Orientation)
                {
                    case ChartAxisOrientation.Left:
                        // With the 40x300 example, this line runs from (40,0) to (40,300).
                        drawingContext.DrawLine(p, new Point(r, t), new Point(r, b));
                        break;
                    case ChartAxisOrientation.Top:
                        drawingContext.DrawLine(p, new Point(l, b), new Point(r, b));
                        break;
                    case ChartAxisOrientation.Right:
                        drawingContext.DrawLine(p, new Point(l, t), new Point(l, b));
                        break;
                    case ChartAxisOrientation.Bottom:
                        drawingContext.DrawLine(p, new Point(l, t), new Point(r, t));
                        break;

                }
            }
        }
    }
}
