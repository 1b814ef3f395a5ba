/*
 * Draws a radial scale of tick marks as one PathGeometry that holds a closed PathFigure for each
 * tick, placed by the arc range, radii, direction, Inwards flag and pivot from RadialShapeBase.
 * DefiningGeometry splits the normalized arc into equal steps fine enough for the main, secondary
 * and tertiary levels. It walks every step index, picks the level of each index by modulus, and
 * calls gettickgeometry with that level's point radius, angular width and shape. Every tick starts
 * on the RadiusX/RadiusY base and reaches inwards or outwards by its level's length. Figures are
 * added tertiary first and main last, and the path is rebuilt on each read.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;

namespace EldaRix.UX.Shapes
{
    public class RadialTickBar : RadialShapeBase
    {
        #region Dependency Property Declarations
               
        /// <summary>
        /// Main tick length from the base radius; it also sets the radii that are checked against 1
        /// before any tick is drawn.
        /// </summary>
        public readonly static DependencyProperty TickLengthProperty = DependencyProperty.Register("TickLength", typeof(double),
          typeof(RadialTickBar), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Secondary and tertiary lengths are measured from the base radius, not from the main tip,
        /// so a value above TickLength makes a secondary tick reach past the main ones.
        /// </summary>
        public readonly static DependencyProperty SecondaryTickLengthProperty = DependencyProperty.Register("SecondaryTickLength", typeof(double),
           typeof(RadialTickBar), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public readonly static DependencyProperty TertiaryTickLengthProperty = DependencyProperty.Register("TertiaryTickLength", typeof(double),
           typeof(RadialTickBar), new FrameworkPropertyMetadata(2.5, FrameworkPropertyMetadataOptions.AffectsRender));

       
        /// <summary>
        /// Shape for each level, as handled by gettickgeometry; all three default to Rectangle.
        /// </summary>
        public readonly static DependencyProperty TickShapeProperty = DependencyProperty.Register("TickShape", typeof(RadialTickAxisTickShape),
         typeof(RadialTickBar), new FrameworkPropertyMetadata(RadialTickAxisTickShape.Rectangle, FrameworkPropertyMetadataOptions.AffectsRender));

        public readonly static DependencyProperty SecondaryTickShapeProperty = DependencyProperty.Register("SecondaryTickShape", typeof(RadialTickAxisTickShape),
        typeof(RadialTickBar), new FrameworkPropertyMetadata(RadialTickAxisTickShape.Rectangle, FrameworkPropertyMetadataOptions.AffectsRender));

        public readonly static DependencyProperty TertiaryTickShapeProperty = DependencyProperty.Register("TertiaryTickShape", typeof(RadialTickAxisTickShape),
       typeof(RadialTickBar), new FrameworkPropertyMetadata(RadialTickAxisTickShape.Rectangle, FrameworkPropertyMetadataOptions.AffectsRender));

       
        /// <summary>
        /// Angular width: the default of 5 spans 2.5 degrees on either side of the tick angle.
        /// </summary>
        public readonly static DependencyProperty TickWidthProperty = DependencyProperty.Register("TickWidth", typeof(double),
          typeof(RadialTickBar), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A width of 0 puts both base corners on one point, so a Rectangle tick at this level
        /// collapses to a radial line.
        /// </summary>
        public readonly static DependencyProperty SecondaryTickWidthProperty = DependencyProperty.Register("SecondaryTickWidth", typeof(double),
         typeof(RadialTickBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public readonly static DependencyProperty TertiaryTickWidthProperty = DependencyProperty.Register("TertiaryTickWidth", typeof(double),
        typeof(RadialTickBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        
        /// <summary>
        /// Counts both end ticks, so 4 ticks divide the arc into 3 intervals; with fewer than 2
        /// nothing is drawn.
        /// </summary>
        public readonly static DependencyProperty NumberTicksProperty = DependencyProperty.Register("NumberTicks", typeof(int),
          typeof(RadialTickBar), new FrameworkPropertyMetadata(4, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Number of secondary ticks inside each main interval; 0 also turns off the tertiary
        /// level.
        /// </summary>
        public readonly static DependencyProperty SecondaryTicksPerMainTickProperty = DependencyProperty.Register("SecondaryTicksPerMainTick", typeof(int),
          typeof(RadialTickBar), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Number of tertiary ticks inside each secondary interval; it is used only while
        /// SecondaryTicksPerMainTick is above 0.
        /// </summary>
        public readonly static DependencyProperty TertiaryTicksPerSecondaryTickProperty = DependencyProperty.Register("TertiaryTicksPerSecondaryTick", typeof(int),
         typeof(RadialTickBar), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));
        #endregion

        #region Public Properties
        [Description("The length of each tick")]
        [Category("Geometry")]
        public double TickLength
        {
            get { return (double)GetValue(TickLengthProperty); }
            set { SetValue(TickLengthProperty, value); }
        }

        [Category("Geometry")]
        [Description("The length of each secondary tick")]
        public double SecondaryTickLength
        {
            get { return (double)GetValue(SecondaryTickLengthProperty); }
            set { SetValue(SecondaryTickLengthProperty, value); }
        }

        [Description("The length of each tertiary tick")]
        [Category("Geometry")]
        public double TertiaryTickLength
        {
            get { return (double)GetValue(TertiaryTickLengthProperty); }
            set { SetValue(TertiaryTickLengthProperty, value); }
        }

        [Description("The shape used for the main ticks.")]
        [Category("Geometry")]
        public RadialTickAxisTickShape TickShape
        {
            get { return (RadialTickAxisTickShape)GetValue(TickShapeProperty); }
            set { SetValue(TickShapeProperty, value); }
        }

        [Description("The shape of secondary ticks.")]
        [Category("Geometry")]
        public RadialTickAxisTickShape SecondaryTickShape
        {
            get { return (RadialTickAxisTickShape)GetValue(SecondaryTickShapeProperty); }
            set { SetValue(SecondaryTickShapeProperty, value); }
        }

        [Category("Geometry")]
        [Description("The shape of tertiary ticks.")]
        public RadialTickAxisTickShape TertiaryTickShape
        {
            get { return (RadialTickAxisTickShape)GetValue(TertiaryTickShapeProperty); }
            set { SetValue(TertiaryTickShapeProperty, value); }
        }

        [Description("The base width of each tick in arc degrees.")]
        [Category("Geometry")]
        public double TickWidth
        {
            get { return (double)GetValue(TickWidthProperty); }
            set { SetValue(TickWidthProperty, value); }
        }

        [Category("Geometry")]
        [Description("The base width of secondary ticks in arc degrees.")]
        public double SecondaryTickWidth
        {
            get { return (double)GetValue(SecondaryTickWidthProperty); }
            set { SetValue(SecondaryTickWidthProperty, value); }
        }

        [Description("The base width of tertiary ticks in arc degrees.")]
        [Category("Geometry")]
        public double TertiaryTickWidth
        {
            get { return (double)GetValue(TertiaryTickWidthProperty); }
            set { SetValue(TertiaryTickWidthProperty, value); }
        }

        [Category("Data")]
        [Description("The number of main ticks.")]
        public int NumberTicks
        {
            get { return (int)GetValue(NumberTicksProperty); }
            set { SetValue(NumberTicksProperty, value); }
        }

        [Category("Data")]
        [Description("The number of secondary ticks between each main tick")]
        public int SecondaryTicksPerMainTick
        {
            get { return (int)GetValue(SecondaryTicksPerMainTickProperty); }
            set { SetValue(SecondaryTicksPerMainTickProperty, value); }
        }

        [Description("The number of tertiary ticks between each secondary tick.")]
        [Category("Data")]
        public int TertiaryTicksPerSecondaryTick
        {
            get { return (int)GetValue(TertiaryTicksPerSecondaryTickProperty); }
            set { SetValue(TertiaryTicksPerSecondaryTickProperty, value); }
        }
        #endregion

        #region Defining Geometry Property
        //Generates the geometrical shape using data from user-defined properties
        protected override Geometry DefiningGeometry
        {
            get
            {
                // One geometry collects every tick figure; it is returned empty when fewer than
                // two ticks are requested.
                PathGeometry pg = new PathGeometry();
                
                // Besides needing at least one interval, this keeps NumberTicks - 1 from being a
                // zero divisor further down.
                if(NumberTicks < 2)
                {
                    
                    return pg;
                }

                // Example: RadiusX 50 and TickLength 5 give radii of 50 and 45 with Inwards, and
                // 50 and 55 without.
                double outerradiusx = Inwards ? RadiusX : RadiusX + TickLength;
                double outerradiusy = Inwards ? RadiusY : RadiusY + TickLength;
                double innerradiusx = Inwards ? RadiusX - TickLength : RadiusX;
                double innerradiusy = Inwards ? RadiusY - TickLength : RadiusY;

                //avoid an invalid acr.
                if (innerradiusx < 1 || outerradiusy < 1)
                {
                    // For example, Inwards with RadiusX 4 and TickLength 5 makes the inner x
                    // radius -1, so no ticks are drawn.
                    return new PathGeometry();
                }

                double mainrx, mainry, mainpointrx, mainpointry;
                double secondaryrx, secondaryry, secondarypointrx, secondarypointry;
                double tertiaryrx, tertiaryry, tertiarypointrx, tertiarypointry;


                 // Whichever way Inwards points, the base works out to RadiusX/RadiusY and the
                 // main tip to RadiusX/RadiusY minus or plus TickLength.
                 mainrx = Inwards ? outerradiusx : innerradiusx;
                 mainry = Inwards ? outerradiusy : innerradiusy;
                 mainpointrx = Inwards ? innerradiusx : outerradiusx;
                 mainpointry = Inwards ? innerradiusy : outerradiusy;

                 secondaryrx = Inwards ? mainrx - SecondaryTickLength : mainrx + SecondaryTickLength;
                 secondaryry = Inwards ? mainry - SecondaryTickLength : mainry + SecondaryTickLength;
                 tertiaryrx = Inwards ? mainrx - TertiaryTickLength : mainrx + TertiaryTickLength;
                 tertiaryry = Inwards ? mainry - TertiaryTickLength : mainry + TertiaryTickLength;


                //position tick shapes relative to both radii and move clockwise.
                //calculate stepping angles.
                double start, end;
                
                PolarPoint.NormalizeDegreeRange(Clockwise, ArcStart, ArcEnd, out start, out end);

                // Equal normalized ends become a full turn of 360 degrees.
                if (start == end)
                {
                    end = start + 360.0;
                }

                double span = end - start;


                //the total number of ticks we are going to step over in beween ArcStart and ArcEnd.
                int totalsteps = NumberTicks - 1;
                // Example: 4 main ticks, 1 secondary per main and 1 tertiary per secondary give 3
                // * 2 * 2 = 12 steps and 13 tick positions.
                if(SecondaryTicksPerMainTick > 0)
                {
                    totalsteps *= (SecondaryTicksPerMainTick + 1);

                    if(TertiaryTicksPerSecondaryTick > 0)
                    {
                        totalsteps *= (TertiaryTicksPerSecondaryTick + 1);
                    }
                }

                // With those 12 steps over a 270 degree span, each step is 22.5 degrees.
                double step = span / totalsteps;

                // Index distance between main ticks: 12 / 3 = 4 in the example. It equals 1 when
                // there are no secondary ticks.
                int secondarystep = totalsteps / (NumberTicks - 1);

                // Index distance between secondary ticks: 4 / 2 = 2 in the example.
                int mainstep = secondarystep / (SecondaryTicksPerMainTick + 1);

                // Index distance between tertiary ticks: 2 / 2 = 1 in the example. With no
                // secondary ticks but some tertiary ticks, integer division of 1 by
                // TertiaryTicksPerSecondaryTick + 1 gives 0.
                int tertiarystep = mainstep / (TertiaryTicksPerSecondaryTick + 1);
                
                double rx;
                double ry;
                double prx;
                double pry;
                double width;
                RadialTickAxisTickShape shape;
                // stroke is set to true for every level, so every segment of every tick is
                // stroked.
                bool stroke;

               

                //tertiary tick geometry first.
                if (TertiaryTicksPerSecondaryTick > 0 && SecondaryTicksPerMainTick > 0)
                {
                    // The combined check on this block keeps the zero tertiarystep case out of the
                    // modulus below. Tertiary ticks run from the base radius to their own tip
                    // radius.
                    rx = tertiaryrx;
                    ry = tertiaryry;
                    width = TertiaryTickWidth;
                    shape = TertiaryTickShape;
                    stroke = true;

                    // Index i sits at start + i * step, built up one step at a time.
                    double curangle = start;
                    for (int iloop = 0; iloop <= totalsteps; iloop++)
                    {
                        // Skips indexes taken by secondary or main ticks; in the example this
                        // leaves 1, 3, 5, 7, 9 and 11.
                        if (iloop % tertiarystep == 0 && iloop % mainstep != 0 && iloop % secondarystep != 0)
                        {
                            pg.Figures.Add(gettickgeometry(curangle, mainrx, mainry, rx, ry, width, shape, stroke));

                          
                        }

                        curangle += step;
                    }
                }

                
                //next secondary tick geometry then main tick geometry so that the main ticks always overlap.
                if (SecondaryTicksPerMainTick > 0)
                {
                    rx = secondaryrx;
                    ry = secondaryry;
                    width = SecondaryTickWidth;
                    shape = SecondaryTickShape;
                    stroke = true;

                    double curangle = start;
                    for(int iloop = 0; iloop <= totalsteps; iloop++)
                    {
                        // Secondary ticks fall on multiples of mainstep that are not main
                        // positions: 2, 6 and 10 in the example.
                        if (iloop % mainstep == 0 && iloop % secondarystep != 0)
                        {
                            pg.Figures.Add(gettickgeometry(curangle, mainrx, mainry, rx, ry, width, shape, stroke));

                        }

                        curangle += step;
                    }
                }

                // Main ticks reach the main tip radius worked out from TickLength.
                rx = mainpointrx;
                ry = mainpointry;
                width = TickWidth;
                shape = TickShape;
                stroke = true;


                double curangle2 = start;
                for (int iloop = 0; iloop <= totalsteps; iloop++)
                {
                    // Main ticks fall on multiples of secondarystep: 0, 4, 8 and 12 in the
                    // example, which are start, +90, +180 and +270 degrees.
                    if (iloop % secondarystep == 0)
                    {
                        pg.Figures.Add(gettickgeometry(curangle2, mainrx, mainry, rx, ry, width, shape, stroke));

                    }

                    curangle2 += step;
                }

                
                return pg;
            }
        }
        #endregion

        //calculations for defining the gemoetry of the ticks are just too long so they are 
        //factored out into method.
        protected PathFigure gettickgeometry(double angle, double baseradiusx, double baseradiusy,
            double pointradiusx, double pointradiusy, double tickwidth, RadialTickAxisTickShape shape,
            bool stroke)
        {

            // Each tick is its own closed figure: the base arc first, then edges out to the tip
            // radius and back to the left base corner.
            PathFigure pf = new PathFigure();
            pf.IsClosed = true;

            // now calculate both edges of the boxed section for this step where we will place the tick.
            PolarPoint leftbase = PolarPoint.FromDegrees(baseradiusx, baseradiusy, angle - (tickwidth / 2.0));
            // The base corners lie half the angular width on either side of the tick angle, on the
            // base radius.
            Point cleftbase = leftbase.ToCartesian(PivotPoint.X, PivotPoint.Y);

            PolarPoint rightbase = PolarPoint.FromDegrees(baseradiusx, baseradiusy, angle + (tickwidth / 2.0));
            Point crightbase = rightbase.ToCartesian(PivotPoint.X, PivotPoint.Y);


            // draw outer line from left to right.
            pf.StartPoint = cleftbase;
            // The base arc always uses SweepDirection.Clockwise and the small-arc flag, whatever
            // the Clockwise property says.
            pf.Segments.Add(new ArcSegment(crightbase, new Size(baseradiusx, baseradiusy),
                    0.0, false, SweepDirection.Clockwise, stroke));

            PolarPoint p1;
            PolarPoint p2;
            PolarPoint p3;

            // A shape value outside these three cases adds nothing after the base arc, so IsClosed
            // closes the arc with a chord.
            switch (shape)
            {
                // Triangle: one edge to the tip at the tick angle on the tip radius, then an edge
                // back to the left base.
                case RadialTickAxisTickShape.Triangle:
                    // draw the geomtry back to the left base line.
                    p1 = PolarPoint.FromDegrees(pointradiusx, pointradiusy, angle);
                    pf.Segments.Add(new LineSegment(p1.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(cleftbase, stroke));
                    break;


                case RadialTickAxisTickShape.Rectangle:

                    // Rectangle: the far side keeps the same angular width, so it is a straight
                    // edge whose length grows with its radius, wider than the base for outward
                    // ticks.
                    p1 = PolarPoint.FromDegrees(pointradiusx, pointradiusy, angle + (tickwidth / 2.0));
                    p2 = PolarPoint.FromDegrees(pointradiusx, pointradiusy, angle - (tickwidth / 2.0));

                    pf.Segments.Add(new LineSegment(p1.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(p2.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(cleftbase, stroke));
                    break;

                case RadialTickAxisTickShape.Pencil:

                    //points where the head of the arrow split the left and right base lines.
                     if (Inwards)
                     {
                         // Pencil shoulders sit tickwidth back from the tip toward the base, using
                         // the angular width value as a radial distance. With the defaults
                         // TickLength 5 and TickWidth 5, an outward main tick has its shoulders on
                         // the base radius itself.
                         p1 = PolarPoint.FromDegrees(pointradiusx + tickwidth, pointradiusy + tickwidth, angle + (tickwidth / 2.0));
                         p3 = PolarPoint.FromDegrees(pointradiusx + tickwidth, pointradiusy + tickwidth, angle - (tickwidth / 2.0));
                     }
                     else
                     {
                         p1 = PolarPoint.FromDegrees(pointradiusx - tickwidth, pointradiusy - tickwidth, angle + (tickwidth / 2.0));
                         p3 = PolarPoint.FromDegrees(pointradiusx - tickwidth, pointradiusy - tickwidth, angle - (tickwidth / 2.0));
                     }

                    //final point of the tick (the head of the arrow).
                    p2 = PolarPoint.FromDegrees(pointradiusx, pointradiusy, angle);

                    // The path runs right shoulder, tip, left shoulder, then back to the left
                    // base.
                    pf.Segments.Add(new LineSegment(p1.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(p2.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(p3.ToCartesian(PivotPoint.X, PivotPoint.Y), stroke));
                    pf.Segments.Add(new LineSegment(cleftbase, stroke));
                    break;
            }




            return pf;
        }
    }
}
