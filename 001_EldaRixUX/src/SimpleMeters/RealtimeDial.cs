/*
 * A WPF panel that draws an analogue gauge from shapes: a gradient face, an inset band with
 * coloured zones, tick markers with numeric labels, a legend, a value box with text, a pivot and a
 * rotated needle. Initialise builds the shapes with default sizes, colours and a sample range.
 * MeasureOverride asks Maths.SelectAxisInterval for the scale start, end, interval, division count
 * and decimal places, then rebuilds one marker and label per division and refills the child list.
 * ArrangeOverride fits a radius and centre for the FaceShape, then lays out labels, face and
 * needle in panel coordinates. dialpoint places every scale position, and rotateneedle uses
 * matching angles.
 */
namespace EldaRix.UX.SimpleMeters
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class RealtimeDial : Panel
    {
        /// <summary>
        /// Each zone owns a polygon that becomes a child in MeasureOverride and gets its points in
        /// layoutdialface; a null zone start or end there means the scale start or scale end.
        /// </summary>
        protected LinkedList<RealtimeDialZone> InsetZones;
        /// <summary>
        /// The requested range; it is passed to Maths.SelectAxisInterval, and all layout uses the
        /// StartValue and EndValue written back by that call instead.
        /// </summary>
        protected double RequiredStartValue;
        protected double RequiredEndValue;
        protected double Divider;
        /// <summary>
        /// Written on every measure; every normalisation divides by EndValue - StartValue, so
        /// layoutdialface and rotateneedle test for equality first.
        /// </summary>
        protected double StartValue;
        protected double EndValue;
        protected double Interval;
        protected byte MaxDecimalPlaces;
        protected long NumberDivisions;
        /// <summary>
        /// Not clamped here; rotateneedle clamps its normalised position to 0..1, so values outside
        /// the scale park the needle at an end.
        /// </summary>
        protected double CurrentValue;
        protected RealtimeDialFaceShape FaceShape;
        /// <summary>
        /// Fraction of a full turn left unused on each side of straight down for circular shapes:
        /// 0.1 leaves a 72 degree gap at the bottom and a 288 degree sweep.
        /// </summary>
        protected double DeadZone;
        protected bool ClockWise;
        /// <summary>
        /// Straight extension below the arc: a fraction of the available height for SemiCircular,
        /// of the smaller side for QuarterCircle, and zero for the circular shapes.
        /// </summary>
        protected double LeaderSize;
        /// <summary>
        /// Width of the inset band and zones as a fraction of the dial radius.
        /// </summary>
        protected double InsetSize;
        protected double LabelInset;
        protected double LabelScale;
        protected double ValueSize;
        protected double LegendSize;
        /// <summary>
        /// These sizes are multiples of the dial radius; NeedleWidth is the full needle width and
        /// NeedleOverhang the length behind the pivot.
        /// </summary>
        protected double PivotSize;
        protected double NeedleWidth;
        protected double NeedleLength;
        protected double NeedleOverhang;
        protected double MajorMarkLength;
        /// <summary>
        /// An offset in normalised scale position, not a radius: on the 0.8 turn circular sweep,
        /// 0.002 widens each side of a marker by 0.0016 turn, about 0.58 degrees.
        /// </summary>
        protected double MajorMarkRadius;
        protected double MajorMarkIndent;
        protected double ValueBoxHeight;
        protected double ValueBoxWidth;
        /// <summary>
        /// Size of the text rectangle as a fraction of the value box; the rest is split equally as
        /// margin.
        /// </summary>
        protected double ValueHeightRatio;
        protected double ValueWidthRatio;
        /// <summary>
        /// Initialise turns these colours into brushes, so changing a colour afterwards does not
        /// alter a brush already built.
        /// </summary>
        protected Color OuterFaceColour;
        protected Color InnerFaceColour;
        protected Color UpperEdgeColour;
        protected Color LowerEdgeColour;
        protected Color DefaultInsetColour;
        protected Color MajorMarkerColour;
        protected Color PivotUpperEdgeColour;
        protected Color PivotLowerEdgeColour;
        protected Color OuterPivotColour;
        protected Color InnerPivotColour;
        protected Color NeedleColour;
        protected Color LegendColour;
        protected Color ValueBackgroundColour;
        protected Color ValueDefaultTextColour;
        protected Color ValueOutsideLimitTextColour;
        /// <summary>
        /// Written by measurelabelsize as the smallest gap between neighbouring label positions
        /// divided by the diagonal of the largest label.
        /// </summary>
        protected double LabelScalingRatio;

        /// <summary>
        /// Built once in Initialise; polygon points are rewritten on each arrange in panel
        /// coordinates, which is why each shape is arranged over the whole panel.
        /// </summary>
        protected Polygon Face;
        protected Polygon DefaultInset;
        /// <summary>
        /// Rebuilt on each measure, one entry per division, in the same order as the label values
        /// so index i in both lists is scale position i.
        /// </summary>
        protected LinkedList<Polygon> MajorMarkers;
        protected LinkedList<FittedText> MajorLabels;
        protected Ellipse Pivot;
        protected Rectangle Needle;
        protected FittedText Legend;
        protected Rectangle ValueBox;
        protected TextBanner Value;


        public RealtimeDial()
        {
            Initialise();
        }


        /// <summary>
        /// Resets every field and rebuilds all shapes, then loads a sample range of 0 to 275, a
        /// value of 98.7 and two zones, so calling it again discards any earlier settings.
        /// </summary>
        public void Initialise()
        {
            InsetZones = new LinkedList<RealtimeDialZone>();

            RequiredStartValue = 0;
            RequiredEndValue = 0;

            StartValue = 0;
            EndValue = 0;
            Interval = 0;
            MaxDecimalPlaces = 0;
            NumberDivisions = 0;

            Divider = 1;

            CurrentValue = 0;

            FaceShape = RealtimeDialFaceShape.CutOffCircular;
            DeadZone = 0.1f;
            ClockWise = true;
            LeaderSize = 0.12f;
            InsetSize = 0.06f;
            LabelScale = 0.53f;
            LabelInset = 0.024f;
            LegendSize = 0.1f;
            ValueSize = 0.23f;
            PivotSize = 0.3f;
            MajorMarkLength = 0.11f;
            MajorMarkRadius = 0.002f;
            MajorMarkIndent = 0.09f;
            NeedleWidth = 0.038f;
            NeedleLength = 0.9f;
            NeedleOverhang = 0.3f;
            ValueBoxHeight = 0.2f;
            ValueBoxWidth = 0.6f;
            ValueHeightRatio = 0.65f;
            ValueWidthRatio = 0.9f;

            LabelScalingRatio = 1;

            OuterFaceColour = Color.FromRgb(40, 40, 40);
            InnerFaceColour = Color.FromRgb(0, 0, 0);
            UpperEdgeColour = Color.FromRgb(200, 200, 200);
            LowerEdgeColour = Color.FromRgb(255, 255, 255);
            DefaultInsetColour = Color.FromRgb(64, 64, 64);
            MajorMarkerColour = Color.FromRgb(220, 220, 215);
            PivotUpperEdgeColour = Color.FromRgb(96, 96, 96);
            PivotLowerEdgeColour = Color.FromRgb(32, 32, 32);
            OuterPivotColour = Color.FromRgb(24, 24, 24);
            InnerPivotColour = Color.FromRgb(48, 48, 48);
            NeedleColour = Color.FromRgb(206, 154, 64);
            LegendColour = Color.FromRgb(96, 96, 96);
            ValueBackgroundColour = Color.FromRgb(0, 0, 0);
            ValueDefaultTextColour = Color.FromRgb(0, 220, 220);
            ValueOutsideLimitTextColour = Color.FromRgb(220, 20, 20);


            Face = new Polygon();
            // An angle of 90 runs the gradient from top to bottom, so the upper edge colour is at
            // the top of the stroke.
            Face.Stroke = new LinearGradientBrush(UpperEdgeColour, LowerEdgeColour, 90);
            Face.StrokeThickness = 3;
            Face.Fill = new RadialGradientBrush(InnerFaceColour, OuterFaceColour);

            DefaultInset = new Polygon();
            DefaultInset.Fill = DefaultInset.Stroke = new SolidColorBrush(DefaultInsetColour);

            Pivot = new Ellipse();
            Pivot.StrokeThickness = 3;
            Pivot.Stroke = new LinearGradientBrush(PivotUpperEdgeColour, PivotLowerEdgeColour, 90);
            Pivot.Fill = new RadialGradientBrush(InnerPivotColour, OuterPivotColour);

            Needle = new Rectangle();
            Needle.Stroke = Needle.Fill = new SolidColorBrush(NeedleColour);

            Legend = new FittedText();

            ValueBox = new Rectangle();
            ValueBox.Stroke = ValueBox.Fill = new SolidColorBrush(ValueBackgroundColour);

            Value = new TextBanner();
            Value.OversizeMode = TextBannerOversizeMode.Shrink;
            Value.TemplateText = "99999";
            Value.Foreground = new SolidColorBrush(ValueDefaultTextColour);


            // Sample scale and reading, used until other values are set.
            RequiredStartValue = 0;
            RequiredEndValue = 275;
            CurrentValue = 98.7f;

            RealtimeDialZone tNewZone = new RealtimeDialZone(new SolidColorBrush(Color.FromRgb(0, 36, 96)), 50);
            InsetZones.AddLast(tNewZone);

            tNewZone = new RealtimeDialZone(250, new SolidColorBrush(Color.FromRgb(96, 0, 0)));
            InsetZones.AddLast(tNewZone);

            Legend.FontFamily = new FontFamily("Arial");
            Legend.Foreground = new SolidColorBrush(LegendColour);
            Legend.FontDefaultSize = 40;
        }


        protected override Size MeasureOverride(Size availableSize)
        {
            // The ref fields receive the scale; NumberDivisions sets how many markers and labels
            // are built below.
            Maths.SelectAxisInterval(10, RequiredStartValue, RequiredEndValue, ref StartValue, ref EndValue, ref Interval, ref NumberDivisions, ref MaxDecimalPlaces);

            MajorMarkers = new LinkedList<Polygon>();
            MajorLabels = new LinkedList<FittedText>();

            double tLabelValue = StartValue;
            // Builds a format such as "{0:N1}" for one decimal place, which renders 25 as "25.0"
            // with culture grouping.
            string tValueFormat = "{0:N" + MaxDecimalPlaces.ToString() + "}";
            // Label values are StartValue plus i times Interval, built by repeated addition.
            for ( int i = 0 ; i < NumberDivisions ; i++)
            {
                Polygon tMark = new Polygon();
                tMark.Fill = tMark.Stroke = new SolidColorBrush(MajorMarkerColour);
                MajorMarkers.AddLast(tMark);

                FittedText tLabel = new FittedText();
                tLabel.FontFamily = new FontFamily("Arial");
                tLabel.Foreground = tMark.Fill;
                tLabel.FontDefaultSize = 48;
                tLabel.Text = string.Format(tValueFormat, tLabelValue);
                MajorLabels.AddLast(tLabel);

                tLabelValue += Interval;
            }

            // Clearing first keeps children from piling up across measures; the add order sets
            // drawing order, so zones cover the default inset, markers and labels cover zones, and
            // the needle paints last over the pivot.
            InternalChildren.Clear();

            InternalChildren.Add(Face);
            InternalChildren.Add(DefaultInset);
            InternalChildren.Add(Legend);
            InternalChildren.Add(ValueBox);
            InternalChildren.Add(Value);

            LinkedListNode<RealtimeDialZone> tZone = InsetZones.First;
            while (tZone != null)
            {
                InternalChildren.Add(tZone.Value.Zone);
                tZone = tZone.Next;
            }


            LinkedListNode<Polygon> tMarker = MajorMarkers.First;
            while (tMarker != null)
            {
                InternalChildren.Add(tMarker.Value);
                tMarker = tMarker.Next;
            }

            LinkedListNode<FittedText> tLabel2 = MajorLabels.First;
            while (tLabel2 != null)
            {
                InternalChildren.Add(tLabel2.Value);
                tLabel2 = tLabel2.Next;
            }

            InternalChildren.Add(Pivot);
            InternalChildren.Add(Needle);

            return base.MeasureOverride(availableSize);
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            double tRadius;
            double tPX;
            double tPY;
            double tLeader;

            // The centre is fitted first, then labels are measured around it; face and needle use
            // a centre moved down by the face stroke thickness, so an arc touching the top edge
            // keeps its stroke inside the panel.
            calculatedialproperties(finalSize, out tRadius, out tPX, out tPY, out tLeader);
            measurelabelsize(finalSize, tRadius, tPX, tPY, tLeader);
            layoutdialface(finalSize, tRadius, tPX, tPY + Face.StrokeThickness, tLeader);
            layoutneedle(finalSize, tRadius, tPX, tPY + Face.StrokeThickness, tLeader);

            Rect tRect = new Rect(0, 0, finalSize.Width, finalSize.Height);

            // The full-panel rectangle keeps polygon point coordinates equal to panel coordinates.
            Face.Arrange(tRect);
            DefaultInset.Arrange(tRect);

            LinkedListNode<RealtimeDialZone> tZone = InsetZones.First;
            while (tZone != null)
            {
                tZone.Value.Zone.Arrange(tRect);
                tZone = tZone.Next;
            }

            LinkedListNode<Polygon> tMarker = MajorMarkers.First;
            while (tMarker != null)
            {
                tMarker.Value.Arrange(tRect);
                tMarker = tMarker.Next;
            }

            int iLabel = 0;
            LinkedListNode<FittedText> tLabel = MajorLabels.First;
            while (tLabel != null)
            {
                double tX;
                double tY;
                // With one division the label sits at position 0 rather than dividing by zero.
                double tNormalValue = NumberDivisions > 1 ? (double)iLabel / (double)(NumberDivisions - 1) : 0;
                // Labels sit just inside the marker tips: with radius 100 and MajorMarkLength 0.11
                // the label radius is about 100 - 12.1 = 87.9.
                dialpoint(tPX, tPY + Face.StrokeThickness, tNormalValue, tRadius - (tRadius * MajorMarkLength * 1.1f), out tX, out tY, false);
                Size tSize = tLabel.Value.TrimmedSize;
                tLabel.Value.Arrange(new Rect(tX - tSize.Width / 2, tY - tSize.Height / 2, tSize.Width, tSize.Height));
                tLabel = tLabel.Next;
                iLabel++;
            }

            return finalSize;
        }


        /// <summary>
        /// Maps a scale position u (0 at the scale start, 1 at its end) to a point at the given
        /// radius around (cx, cy). Angles are computed in turns, where 0 points right and 0.25
        /// points up; nodead makes the circular shapes use the whole circle, starting and ending
        /// straight down.
        /// </summary>
        protected void dialpoint(double cx, double cy, double u, double radius, out double x, out double y, bool nodead)
        {
            x = cx;
            y = cy;
            double tStart;
            double tEnd;
            double tValue = 0;

            double tDead;
            double tLive;

            double tRadian;

            switch(FaceShape)
            {
                case RealtimeDialFaceShape.CutOffCircular:
                case RealtimeDialFaceShape.Circular:
                    if (nodead == false)
                    {
                        tDead = DeadZone;
                        tLive = 1 - DeadZone;
                    }
                    else
                    {
                        tDead = 0;
                        tLive = 1;
                    }

                    // Clockwise with DeadZone 0.1: start is 0.65 turn (lower left) and end is
                    // -0.15 turn (lower right), so u = 0.5 gives 0.25 turn, straight up.
                    // Anticlockwise swaps the two ends.
                    if (ClockWise == true)
                    {
                        tStart = 0.75 - tDead;
                        tEnd = 0.75 - tLive;
                    }
                    else
                    {
                        tStart = 0.75 - (1 - tDead);
                        tEnd = 0.75 - (1 - tLive);
                    }

                    // Linear interpolation, so equal steps in u give equal angles along the sweep.
                    tValue = tStart + (tEnd - tStart) * u;

                    break;

                // Runs from the left (0.5 turn) over the top to the right (0 turn) when clockwise.
                case RealtimeDialFaceShape.SemiCircular:
                    if (ClockWise == true)
                    {
                        tValue = 0.5 - (u * 0.5);
                    }
                    else
                    {
                        tValue = (u * 0.5);
                    }
                    break;

                // Runs from straight up (0.25 turn) to the right (0 turn) when clockwise; an
                // unlisted shape leaves tValue at 0, the right-hand point.
                case RealtimeDialFaceShape.QuarterCircle:
                    if (ClockWise == true)
                    {
                        tValue = 0.25 - (0.25 * u);
                    }
                    else
                    {
                        tValue = 0 + (0.25 * u);
                    }
                    break;
            }

            // y is subtracted because screen y grows downward, so positive angles go up the
            // screen.
            tRadian = tValue * 2 * Math.PI;
            x = cx + (radius * Math.Cos(tRadian));
            y = cy - (radius * Math.Sin(tRadian));
        }


        /// <summary>
        /// Fits the largest dial radius and its centre into the given size for the current
        /// FaceShape, and returns the leader length for the shapes that have one.
        /// </summary>
        protected void calculatedialproperties(Size size, out double maxradius, out double px, out double py, out double leader)
        {
            maxradius = 0;
            px = 0;
            py = 0;
            leader = 0;

            double tAvailHeight = size.Height;
            double tAvailWidth = size.Width;
            double tDialPy;
            double tDialPx;

            double tDialRadius;
            double tArcHeight;

            tDialPx = tAvailWidth / 2;
            tDialPy = tAvailHeight / 2;

            switch (FaceShape)
            {
                // Example: 400 by 300 gives radius 150 centred at (200, 150).
                case RealtimeDialFaceShape.Circular:
                    tDialRadius = tAvailWidth;
                    if (tAvailHeight < tDialRadius)
                    {
                        tDialRadius = tAvailHeight;
                    }
                    tDialRadius /= 2;

                    maxradius = tDialRadius;
                    px = tDialPx;
                    py = tDialPy;
                    break;


                case RealtimeDialFaceShape.CutOffCircular:
                    // The arc's end points sit this far down, as a fraction of the full diameter:
                    // DeadZone 0.1 gives 0.5 * (sin(234 degrees) + 1), about 0.0955. For 400 by
                    // 300, tArcHeight is about 28.65, the radius is 328.65 / 2, about 164.3, and
                    // the centre drops to about 164.3, so the top touches the panel top and the
                    // cut edge sits near the bottom.
                    double tCutOffValue = 0.5 * (Math.Sin((0.75 - DeadZone) * 2 * Math.PI) + 1);
                    tArcHeight = tAvailHeight * tCutOffValue;

                    tDialRadius = tAvailWidth;
                    if (tDialRadius > tAvailHeight + tArcHeight)
                    {
                        tDialRadius = tAvailHeight + tArcHeight;
                    }
                    tDialRadius /= 2;

                    maxradius = tDialRadius;
                    px = tDialPx;
                    py = tDialPy + (tArcHeight / 2);
                    break;

                case RealtimeDialFaceShape.SemiCircular:
                    // Example 400 by 200: leader 24, radius min(200, 176) = 176, centre y = 100 +
                    // 88 - 12 = 176, so the arc touches the top and the leader fills the last 24
                    // pixels.
                    leader = LeaderSize * tAvailHeight;

                    tDialRadius = tDialPx;
                    if (tAvailHeight - leader < tDialRadius)
                    {
                        tDialRadius = tAvailHeight - leader;
                    }

                    maxradius = tDialRadius;
                    px = tDialPx;
                    py = tDialPy + ((int)((double)maxradius / 2) - leader / 2);
                    break;

                case RealtimeDialFaceShape.QuarterCircle:
                    // Example 200 by 200: leader 24, radius 176, centre (24, 176), so the arc runs
                    // from (24, 0) to (200, 176).
                    tDialRadius = tAvailWidth;
                    if (tAvailHeight < tDialRadius)
                    {
                        tDialRadius = tAvailHeight;
                    }
                    leader = (int)((double)LeaderSize * tDialRadius);

                    tDialRadius = tAvailWidth - leader;
                    if (tAvailHeight - leader < tDialRadius)
                    {
                        tDialRadius = tAvailHeight - leader;
                    }

                    maxradius = tDialRadius;
                    px = tDialPx - ((int)((double)maxradius / 2) - leader / 2);
                    py = tDialPy + ((int)((double)maxradius / 2) - leader / 2);

                    break;
            }
        }


        protected void layoutdialface(Size size, double maxradius, double px, double py, double leader)
        {
            // Point count grows with size: radius 164 gives 41 + 20 = 61 points per edge.
            int tFaceElements = (int)(maxradius / 4 + 20);
            Face.Points = new PointCollection(tFaceElements + 3);
            DefaultInset.Points = new PointCollection(tFaceElements * 2);

            double tEdgePosition = 0;

            double tX;
            double tY;

            for (int i = 0; i < tFaceElements; i++)
            {
                double tNormalValue = (double)i / (double)(tFaceElements - 1);
                // The cut-off face follows only the live sweep, so its polygon closes with a
                // straight chord across the bottom; the other shapes take the full outline.
                dialpoint(px, py, tNormalValue, maxradius, out tX, out tY, FaceShape == RealtimeDialFaceShape.CutOffCircular ? false : true);
                Face.Points.Add(new Point(tX, tY));

                // The y of the first face point, raised by the stroke thickness, marks the cut-off
                // bottom edge used to clamp markers below.
                if (i == 0)
                {
                    tEdgePosition = tY - Face.StrokeThickness;
                }

                // The inset band's outer edge follows the inside of the face stroke.
                dialpoint(px, py, tNormalValue, maxradius - Face.StrokeThickness, out tX, out tY, false);
                DefaultInset.Points.Add(new Point(tX, tY));
            }


            // The semicircle gets points straight down by the leader length near both ends, giving
            // it a flat base; the face capacity of tFaceElements + 3 leaves room for them.
            switch(FaceShape)
            {
                case RealtimeDialFaceShape.SemiCircular:
                    Face.Points.Insert(0, new Point(Face.Points[0].X, py + leader));
                    Face.Points.Add(new Point(Face.Points[tFaceElements - 1].X, py + leader));
                    break;
            }


            //Right-hand edge
            for (int i = tFaceElements - 1; i >= 0; i--)
            {
                double tNormalValue = (double)i / (double)(tFaceElements - 1);
                // The inner edge is walked backwards so the outline goes out along the outer arc
                // and back along the inner one, forming a closed band that does not cross itself.
                dialpoint(px, py, tNormalValue, maxradius - (maxradius * InsetSize) - Face.StrokeThickness, out tX, out tY, false);
                DefaultInset.Points.Add(new Point(tX, tY));
            }


            double tInnerStart;
            double tInnerEnd;

            int tNumZonePoints;
            double tZoneNormal;
            // Skipped when the scale has zero span, as the normalisation below would divide by
            // zero.
            if (EndValue != StartValue)
            {
                //Add inset zones
                LinkedListNode<RealtimeDialZone> tZone = InsetZones.First;
                while (tZone != null)
                {
                    if (tZone.Value.StartValue == null)
                    {
                        tInnerStart = 0;
                    }
                    else
                    {
                        // With a scale of 0 to 275, a zone value of 50 normalises to 50 / 275,
                        // about 0.182.
                        tInnerStart = ((double)tZone.Value.StartValue - StartValue) / (EndValue - StartValue);
                    }

                    if (tZone.Value.EndValue == null)
                    {
                        tInnerEnd = 1;
                    }
                    else
                    {
                        tInnerEnd = ((double)tZone.Value.EndValue - StartValue) / (EndValue - StartValue);
                    }

                    // A zone with zero or reversed span gets an empty point collection below, so
                    // it draws nothing.
                    if (tInnerEnd > tInnerStart)
                    {
                        // Points in proportion to the zone's share of the arc: 0.182 of 61 points
                        // gives 11; the minimum of 2 keeps the i / (n - 1) step below from
                        // dividing by zero.
                        tNumZonePoints = (int)((tInnerEnd - tInnerStart) * tFaceElements);
                        if (tNumZonePoints < 2)
                        {
                            tNumZonePoints = 2;
                        }
                        tZone.Value.Zone.Points = new PointCollection(tNumZonePoints * 2);

                        //Left-hand edge
                        for (int i = 0; i < tNumZonePoints; i++)
                        {
                            tZoneNormal = tInnerStart + ((double)i / ((double)(tNumZonePoints - 1))) * (tInnerEnd - tInnerStart);
                            dialpoint(px, py, tZoneNormal, maxradius - Face.StrokeThickness, out tX, out tY, false);
                            tZone.Value.Zone.Points.Add(new Point(tX, tY));
                        }

                        //Right-hand edge
                        for (int i = tNumZonePoints - 1; i >= 0; i--)
                        {
                            tZoneNormal = tInnerStart + ((double)i / ((double)(tNumZonePoints - 1))) * (tInnerEnd - tInnerStart);
                            dialpoint(px, py, tZoneNormal, maxradius - (maxradius * InsetSize) - Face.StrokeThickness, out tX, out tY, false);
                            tZone.Value.Zone.Points.Add(new Point(tX, tY));
                        }
                    }
                    else
                    {
                        tZone.Value.Zone.Points = new PointCollection();
                    }

                    tZone = tZone.Next;
                }
            }

            // Each marker is a six-point outline: outer edge at its centre and both sides,
            // indented shoulders, and a tip MajorMarkLength in from the edge.
            int iMarker = 0;
            double tLength = maxradius * MajorMarkLength;
            double tIndent = maxradius * MajorMarkIndent;
            LinkedListNode<Polygon> tMarkers = MajorMarkers.First;
            while (tMarkers != null)
            {
                Polygon tMarker = tMarkers.Value;
                tMarker.Points = new PointCollection(6);

                // Marker i sits at i / (NumberDivisions - 1), matching the label positions in
                // ArrangeOverride.
                double tNormalValue = (double)iMarker / (double)(NumberDivisions - 1);
                dialpoint(px, py, tNormalValue, maxradius - Face.StrokeThickness, out tX, out tY, false);
                tMarker.Points.Add(new Point(tX, tY));

                dialpoint(px, py, tNormalValue + MajorMarkRadius, maxradius - Face.StrokeThickness, out tX, out tY, false);
                // At the ends of a cut-off dial the widened outer points can fall below the flat
                // bottom edge, so they are lifted to it.
                if (FaceShape == RealtimeDialFaceShape.CutOffCircular && tY > tEdgePosition)
                {
                    tY = tEdgePosition;
                }
                tMarker.Points.Add(new Point(tX, tY));

                dialpoint(px, py, tNormalValue + MajorMarkRadius, maxradius - Face.StrokeThickness - tIndent, out tX, out tY, false);
                tMarker.Points.Add(new Point(tX, tY));

                dialpoint(px, py, tNormalValue, maxradius - Face.StrokeThickness - tLength, out tX, out tY, false);
                tMarker.Points.Add(new Point(tX, tY));

                dialpoint(px, py, tNormalValue - MajorMarkRadius, maxradius - Face.StrokeThickness - tIndent, out tX, out tY, false);
                tMarker.Points.Add(new Point(tX, tY));

                dialpoint(px, py, tNormalValue - MajorMarkRadius, maxradius - Face.StrokeThickness, out tX, out tY, false);
                if (FaceShape == RealtimeDialFaceShape.CutOffCircular && tY > tEdgePosition)
                {
                    tY = tEdgePosition;
                }
                tMarker.Points.Add(new Point(tX, tY));

                tMarkers = tMarkers.Next;
                iMarker++;
            }

            // The legend is centred one third of the radius from the centre at scale midpoint,
            // which is straight up for the circular shapes.
            dialpoint(px, py, 0.5, maxradius / 3, out tX, out tY, false);
            Size tSize = Legend.TrimmedSize;
            Rect tRect = new Rect((tX - tSize.Width / 2),
                                  (tY - tSize.Height / 2),
                                  tSize.Width,
                                  tSize.Height);
            Legend.Arrange(tRect);

            //Layout Value Box

            if (maxradius > 0)
            {
                // Only the circular shapes get a value box; for the others the method ends here.
                switch (FaceShape)
                {
                    case RealtimeDialFaceShape.Circular:
                    case RealtimeDialFaceShape.CutOffCircular:
                        break;
                    default:
                        return;
                }

                double tX1;
                double tY1;

                // The two ends of the live arc; tY keeps the y from the second call, which for the
                // circular shapes equals the first by symmetry.
                dialpoint(px, py, 0, maxradius, out tX, out tY, false);
                dialpoint(px, py, 1, maxradius, out tX1, out tY, false);

                // Orders the x values so tX is the left end; tY1 is only a temporary for the swap.
                if (tX1 < tX)
                {
                    tY1 = tX;
                    tX = tX1;
                    tX1 = tY1;
                }

                // Horizontally midway between the arc ends and vertically halfway from the centre
                // to them: with DeadZone 0.1 that is about 0.40 of the radius below the centre.
                tX = tX + (tX1 - tX) / 2;
                tY = py + (tY - py) / 2;

                // Example radius 100: a 60 by 20 box whose top edge is tY, centred on tX.
                tRect = new Rect(tX - (maxradius * ValueBoxWidth) / 2,
                                 tY,
                                 maxradius * ValueBoxWidth,
                                 maxradius * ValueBoxHeight);
                ValueBox.Arrange(tRect);

                // Example radius 100: a 54 by 13 text area, 3.5 down from the box top, centred in
                // the box.
                tRect = new Rect(tX - (maxradius * ValueBoxWidth * ValueWidthRatio) / 2,
                                 tY + ((maxradius * ValueBoxHeight) * (1 - ValueHeightRatio)) / 2,
                                 maxradius * ValueBoxWidth * ValueWidthRatio,
                                 maxradius * ValueBoxHeight * ValueHeightRatio);
                Value.Arrange(tRect);
            }
        }


        /// <summary>
        /// Places the pivot and needle at the dial centre, then rotates the needle to the current
        /// value.
        /// </summary>
        protected void layoutneedle(Size size, double maxradius, double px, double py, double leader)
        {
            double tHalfWidth;
            double tLength;
            double tOverhang;

            // tRadius is used as the pivot ellipse's width and height.
            double tRadius = maxradius * PivotSize;
            double tHalfRadius = tRadius / 2;

            Rect tRect = new Rect(px - tHalfRadius, py - tHalfRadius, tRadius, tRadius);
            Pivot.Arrange(tRect);

            tHalfWidth = maxradius * NeedleWidth;
            tHalfRadius = tHalfWidth / 2;
            tLength = maxradius * NeedleLength;
            tOverhang = maxradius * NeedleOverhang;

            // The needle rectangle points straight up from the centre by tLength and extends
            // tOverhang behind it; tHalfWidth holds the full width here.
            tRect = new Rect(px - tHalfRadius, py - tLength, tHalfWidth, tOverhang + tLength);
            Needle.Arrange(tRect);

            // Passes the pivot in the needle's own coordinates, half its width across and tLength
            // down, because the rotation centre is relative to the needle.
            rotateneedle(tHalfRadius, tLength);
        }


        /// <summary>
        /// Sets the needle's rotation from CurrentValue; px and py are the rotation centre in
        /// needle coordinates, not the dial centre.
        /// </summary>
        protected void rotateneedle(double px, double py)
        {
            double tRange = 0;
            double tFraction = 0;

            double tStart = 0;
            double tEnd = 0;

            double tRotation = 0;

            if (EndValue == StartValue)
            {
                // Leaves any earlier rotation in place when the scale has zero span.
                return;
            }

            // Example: 98.7 on 0 to 275 gives about 0.359.
            tRange = (CurrentValue - StartValue) / (EndValue - StartValue);
            if (tRange < 0)
            {
                tRange = 0;
            }
            if (tRange > 1)
            {
                tRange = 1;
            }

            // Angles are measured from straight up, with positive values turning clockwise on
            // screen, and match dialpoint's sweeps: DeadZone 0.1 gives -144 to 144 degrees, so
            // 0.359 clockwise is about -40.6 degrees.
            switch (FaceShape)
            {
                case RealtimeDialFaceShape.CutOffCircular:
                case RealtimeDialFaceShape.Circular:
                    tStart = -180 + (360 * DeadZone);
                    tEnd = 180 - (360 * DeadZone);
                    break;

                case RealtimeDialFaceShape.SemiCircular:
                    tStart = -90;
                    tEnd = 90;
                    break;

                case RealtimeDialFaceShape.QuarterCircle:
                    tStart = 0;
                    tEnd = 90;
                    break;
            }

            if (ClockWise == true)
            {
                tRotation = tStart + ((tEnd - tStart) * tRange);
            }
            else
            {
                // Anticlockwise starts from the other end so the needle sweeps the same arc the
                // opposite way.
                tRotation = tEnd - ((tEnd - tStart) * tRange);
            }

            // Replacing the transform each arrange keeps rotations from accumulating.
            Needle.RenderTransform = new RotateTransform(tRotation, px, py);
        }


        /// <summary>
        /// Computes LabelScalingRatio by comparing the tightest spacing between neighbouring label
        /// positions with the largest label's diagonal.
        /// </summary>
        protected void measurelabelsize(Size size, double maxradius, double px, double py, double leader)
        {
            // Needs at least two labels to have a spacing, and a non-zero size to measure in.
            if (NumberDivisions < 2 || size.Width == 0 || size.Height == 0)
            {
                return;
            }

            int iLabel = 0;
            double tLastX = 0;
            double tLastY = 0;
            // Squared distances are compared, so the sentinel only has to exceed any real squared
            // gap.
            double tMinDistance = 1e8;

            LinkedListNode<FittedText> tLabel = MajorLabels.First;

            Size tMaxLabelSize = new Size(0, 0);
            while (tLabel != null)
            {
                // Each label is measured against the whole panel before its TrimmedSize is read.
                tLabel.Value.Measure(size);
                Size tSize = tLabel.Value.TrimmedSize;
                if (tSize.Width > tMaxLabelSize.Width)
                {
                    tMaxLabelSize.Width = tSize.Width;
                }
                if (tSize.Height > tMaxLabelSize.Height)
                {
                    tMaxLabelSize.Height = tSize.Height;
                }

                double tX;
                double tY;
                double tNormalValue = (double)iLabel / (double)(NumberDivisions - 1);
                dialpoint(px, py, tNormalValue, maxradius - (maxradius * MajorMarkLength * 1.1f), out tX, out tY, false);

                if (iLabel == 0)
                {
                    tLastX = tX;
                    tLastY = tY;
                }
                else
                {
                    // Only consecutive labels are compared, as they are the nearest neighbours
                    // along the arc.
                    double tDistance = (tX - tLastX) * (tX - tLastX) + (tY - tLastY) * (tY - tLastY);
                    if (tDistance < tMinDistance)
                    {
                        tMinDistance = tDistance;
                    }
                    tLastX = tX;
                    tLastY = tY;
                }

                tLabel = tLabel.Next;
                iLabel++;
            }

            // Example: a 30 pixel gap and a largest label of 40 by 20 (diagonal about 44.7) give a
            // ratio of about 0.67; a zero diagonal keeps the ratio at 1.
            tMinDistance = Math.Sqrt(tMinDistance);
            double tDiagonal = Math.Sqrt(tMaxLabelSize.Width * tMaxLabelSize.Width + tMaxLabelSize.Height * tMaxLabelSize.Height);

            LabelScalingRatio = 1;
            if (tDiagonal != 0)
            {
                LabelScalingRatio = tMinDistance / tDiagonal;
            }
        }
    }


    /// <summary>
    /// Selects the dial outline; CutOffCircular is 0 and is the shape Initialise sets.
    /// </summary>
    public enum RealtimeDialFaceShape
    {
        CutOffCircular = 0,
        Circular,
        SemiCircular,
        QuarterCircle
    }
}
