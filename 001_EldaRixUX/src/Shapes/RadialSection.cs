/*
 * Draws a curved band of fixed radial thickness between two arcs around PivotPoint, using the arc
 * range, radii and direction from RadialShapeBase. Inwards decides whether the band lies inside or
 * outside RadiusX/RadiusY. DefiningGeometry rebuilds one closed figure on every read, in this
 * order: outer arc, radial edge, inner arc back, radial edge.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;

namespace EldaRix.UX.Shapes
{
    public class RadialSection : RadialShapeBase
    {
        #region Dependency Property Declarations
        //indicates the radial thickness of the section
        public readonly static DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double),
          typeof(RadialSection), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));


        #endregion

        #region Public Properties
        /// <summary>
        /// Radial depth of the band, in the same units as the radii; the default is 5.
        /// </summary>
        [Category("Radial Layout")]
        [Description("Specifies the thickness of the arc section.")]
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }
        #endregion

        #region Defining Geometry Property
        //Generates the geometrical shape using data from user-defined properties
        protected override Geometry DefiningGeometry
        {
            get
            {
                double startdegree, enddegree;

                // With RadiusX 50 and Thickness 5, Inwards gives radii 50 and 45, otherwise 55 and
                // 50, so RadiusX always stays one edge of the band.
                double outerradiusx = Inwards ? RadiusX : RadiusX + Thickness;
                double outerradiusy = Inwards ? RadiusY : RadiusY + Thickness;
                double innerradiusx = Inwards ? RadiusX - Thickness : RadiusX;
                double innerradiusy = Inwards ? RadiusY - Thickness : RadiusY;

                //avoid an invalid acr.
                if(innerradiusx < 1 || innerradiusy < 1)
                {
                    // An inner radius under 1 yields an empty geometry; for example, Inwards with
                    // RadiusX 5 and Thickness 5 gives an inner radius of 0.
                    return new PathGeometry();
                }

                PolarPoint.NormalizeDegreeRange(Clockwise, ArcStart, ArcEnd, out startdegree, out enddegree);

                bool isfull = false;
                // Equal normalized ends mean a full ring, drawn from start to start + 360.
                if(startdegree == enddegree)
                {
                    enddegree = startdegree + 360;
                    isfull = true;
                }

                PolarPoint innerstart = PolarPoint.FromDegrees(innerradiusx, innerradiusy, startdegree);
                PolarPoint outerstart = PolarPoint.FromDegrees(outerradiusx, outerradiusy, startdegree);

                PolarPoint outerend = PolarPoint.FromDegrees(outerradiusx, outerradiusy, enddegree);
                PolarPoint innerend = PolarPoint.FromDegrees(innerradiusx, innerradiusy, enddegree);

                // Both arcs span the same angle, so one flag serves them both; over 180 tells WPF
                // to take the longer of the two possible arcs.
                bool islargearc = Math.Abs(enddegree - startdegree) > 180.0;

                PathFigure pf = new PathFigure();
                pf.IsClosed = true;


                pf.StartPoint = outerstart.ToCartesian(PivotPoint.X, PivotPoint.Y);

                // Outer arc runs in the gauge direction, then the inner arc runs back the opposite
                // way, so the figure closes as one band. A full circle goes round in two halves,
                // since one arc cannot end where it starts.
                if (isfull)
                {
                    pf.Segments.Add(new ArcSegment(PolarPoint.FromDegrees(outerradiusx, outerradiusy, startdegree + 180).ToCartesian(PivotPoint.X, PivotPoint.Y), new Size(outerradiusx, outerradiusy), 0.0, false, Clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                }
                pf.Segments.Add(new ArcSegment(outerend.ToCartesian(PivotPoint.X, PivotPoint.Y), new Size(outerradiusx, outerradiusy), 0.0, islargearc, Clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                // Radial edge from the end of the outer arc to the end of the inner arc at the
                // same angle.
                pf.Segments.Add(new LineSegment(innerend.ToCartesian(PivotPoint.X, PivotPoint.Y), true));
                if (isfull)
                {
                    pf.Segments.Add(new ArcSegment(PolarPoint.FromDegrees(innerradiusx, innerradiusy, startdegree + 180).ToCartesian(PivotPoint.X, PivotPoint.Y), new Size(innerradiusx, innerradiusy), 0.0, false, Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                }
                // The reversed sweep brings the inner arc back to the start angle, so the band
                // does not cross itself.
                pf.Segments.Add(new ArcSegment(innerstart.ToCartesian(PivotPoint.X, PivotPoint.Y), new Size(innerradiusx, innerradiusy), 0.0, islargearc, Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                pf.Segments.Add(new LineSegment(outerstart.ToCartesian(PivotPoint.X, PivotPoint.Y), true));

                // With a single figure, Fill covers only the band between the two radii.
                return new PathGeometry() { Figures = { pf } };
            }
        }
        #endregion



    }
}
