/*
 * Builds the filled outline of a radial gauge face from the arc range, radii, direction and pivot
 * inherited from RadialShapeBase. DefiningGeometry recomputes the path on every read. Equal
 * normalized ends produce a complete ellipse. A span of at most 180 degrees becomes a wedge closed
 * through the pivot, and a longer span is closed straight from its end back to its start.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;

namespace EldaRix.UX.Shapes
{
    public class RadialFace : RadialShapeBase
    {
        #region Dependency Property Declarations

        /// <summary>
        /// Both margins default to 0 and are registered with AffectsRender, so changing either one
        /// invalidates rendering.
        /// </summary>
        public readonly static DependencyProperty MinimumMarginXProperty = DependencyProperty.Register("MinimumMarginX", typeof(double),
           typeof(RadialFace), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public readonly static DependencyProperty MinimumMarginYProperty = DependencyProperty.Register("MinimumMarginY", typeof(double),
          typeof(RadialFace), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
        public RadialFace()
        {
        }

        #region Public Properties
        [Description("The minimum horizontal margin allowed between the pivot point and the edge of the face.")]
        [Category("Radial Layout")]
        public double MinimumMarginX
        {
            get { return (double)GetValue(MinimumMarginXProperty); }
            set { SetValue(MinimumMarginXProperty, value); }
        }

        [Category("Radial Layout")]
        [Description("The minimum vertical margin allowed between the pivot point and the edge of the face.")]
        public double MinimumMarginY
        {
            get { return (double)GetValue(MinimumMarginYProperty); }
            set { SetValue(MinimumMarginYProperty, value); }
        }
        #endregion
        #region Defining Geometry Property
        //Generates the geometrical shape using data from user-defined properties
        protected override Geometry DefiningGeometry
        {
            get
            {
                double startdegree, enddegree;

                 Point[] p = new Point[5];

                 PolarPoint.NormalizeDegreeRange(Clockwise, ArcStart, ArcEnd, out startdegree, out enddegree);

                 bool isfull = false;
                 // Equal ends are read as a full turn. One ArcSegment cannot end on its own start
                 // point, so the turn is split at start + 180.
                 if (startdegree == enddegree)
                 {
                     enddegree = startdegree + 360;
                     isfull = true;
                 }

                // The flag makes WPF take the longer of the two arcs joining the endpoints: a span
                // of 270 sets it, a span of 90 does not.
                bool islargearc = Math.Abs(enddegree - startdegree) > 180.0;
               
                PathFigure pf;

                // p[0] and p[4] are the ends of the arc on the RadiusX by RadiusY ellipse around
                // PivotPoint.
                p[0] = PolarPoint.FromDegrees(RadiusX, RadiusY , startdegree).ToCartesian(PivotPoint.X, PivotPoint.Y );
                p[4] = PolarPoint.FromDegrees(RadiusX, RadiusY, enddegree).ToCartesian(PivotPoint.X, PivotPoint.Y);
               
                PathGeometry pg = new PathGeometry();

                pf = new PathFigure();
                pf.IsClosed = true;


                pf.StartPoint = p[0];

                if (isfull)
                {
                    Point mid = PolarPoint.FromDegrees(RadiusX, RadiusY, startdegree + 180).ToCartesian(PivotPoint.X, PivotPoint.Y);
                    pf.Segments.Add(new ArcSegment(mid, new Size(RadiusX, RadiusY), 0.0, false, Clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                }

                pf.Segments.Add(new ArcSegment(p[4], new Size(RadiusX, RadiusY ), 0.0, islargearc, Clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                // A normalized range of 0 to 90 gives a quarter wedge through the pivot. For 0 to
                // 270 no pivot lines are added, so IsClosed joins the end to the start with a
                // chord.
                if (!islargearc)
                {
                    pf.Segments.Add(new LineSegment(PivotPoint, true));
                    pf.Segments.Add(new LineSegment(p[0], true));
                }

                pg.Figures.Add(pf);

               
                return pg;
            }
        }
        #endregion



    }
}
