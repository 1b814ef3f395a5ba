using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace EldaRix.UX.Realtime
{
    /// <summary>
    /// class RadialGauge is a display gauge that has its display values
    /// represented an a radial scale.
    /// </summary>
    public class RadialGauge : Panel
    {

        /// <summary>
        /// The face is the first child, so later children draw on top of it.
        /// </summary>
        protected Ellipse m_face;

        public RadialGauge()
            : base()
        {
            m_face = new Ellipse();
            m_face.Fill = new SolidColorBrush(Colors.Black);
            InternalChildren.Add(m_face);
        }



        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Centres a circular face in the available size, using the smaller half dimension as its
        /// radius. For example, 200 by 100 gives radius 50 centred at (100, 50).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = finalSize.Width;
            double height = finalSize.Height;

            double halfwidth = width / 2.0;
            double halfheight = height / 2.0;


            // Sizes under one pixel are zeroed, but halfwidth and halfheight were already computed
            // from the original size, so the radius still uses it.
            if (width < 1 || height < 1)
            {
                width = height = 0;
            }

            //we need to determine the min half width and half height.
            double radius = Math.Min(halfwidth, halfheight);
            double diameter = radius * 2.0;
            Point center = new Point(halfwidth,  halfheight);

            //arrange the face on the gauge.
            Rect facerect = new Rect(center.X - radius , 
                center.Y - radius, diameter , diameter );


            m_face.Arrange(facerect);
            // The other children are arranged over the whole gauge.
            foreach (UIElement child in InternalChildren)
            {
                if (child != null && child != m_face)
                    child.Arrange(new Rect(finalSize));
            }
            return base.ArrangeOverride(finalSize);
        }
    }
}
