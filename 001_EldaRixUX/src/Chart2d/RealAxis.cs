#region Using directives

using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

#endregion

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// ChartAxis_Real class for coding RealAxis axis presentation.
	/// </summary>
	public class RealAxis:ChartAxis
	{
		public static readonly DependencyProperty StartValueProperty = DependencyProperty.Register
			(
				"StartValue",
				typeof(Double),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						0.0, 
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// The value at the start of the axis
		/// </summary>

		[Category("Data")]
		[Description("The value at the start of the axis.")]
		public Double StartValue
		{
			get	{ return (Double)GetValue(StartValueProperty); }
			set	{ SetValue(StartValueProperty, value); }
		}

		public static readonly DependencyProperty EndValueProperty = DependencyProperty.Register
			(
				"EndValue",
				typeof(Double),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						1.0,
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// The value at the end of the axis
		/// </summary>
	
		[Category("Data")]
		[Description("The value at the end of the axis.")]
		public Double EndValue
		{
			get	{ return (Double)GetValue(EndValueProperty); }
			set	{ SetValue(EndValueProperty, value); }
		}
		
		public static readonly DependencyProperty MaxDivisionsProperty = DependencyProperty.Register
			(
				"MaxDivisions",
				typeof(Int32),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						16, 
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// Guideline for maximum number of divisions for the viewable
		/// portion of the axis
		/// </summary>

		[Category("Appearance")]
		[Description("Guideline for maximum number of divisions for the viewable portion of the axis.")]
		public int MaxDivisions
		{
			get	{ return (int)GetValue(MaxDivisionsProperty); }
			set	{ SetValue(MaxDivisionsProperty, value); }
		}

		public static readonly DependencyProperty PixelsPerDivisionXProperty = DependencyProperty.Register
			(
				"PixelsPerDivisionX",
				typeof(Double),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						50.0, 
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// Target number of pixels per division of the viewable
		/// portion of horizontal axises
		/// </summary>

		[Category("Appearance")]
		[Description("Target number of pixels per division of the viewable portion of horizontal axises.")]
		public double PixelsPerDivisionX
		{
			get	{ return (double)GetValue(PixelsPerDivisionXProperty); }
			set	{ SetValue(PixelsPerDivisionXProperty, value); }
		}

		public static readonly DependencyProperty PixelsPerDivisionYProperty = DependencyProperty.Register
			(
				"PixelsPerDivisionY",
				typeof(Double),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						50.0,
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// Target number of pixels per division of the viewable
		/// portion of vertical axises
		/// </summary>

		[Category("Appearance")]
		[Description("Target number of pixels per division of the viewable portion of vertical axises.")]
		public double PixelsPerDivisionY
		{
			get	{ return (double)GetValue(PixelsPerDivisionYProperty); }
			set	{ SetValue(PixelsPerDivisionYProperty, value); }
		}

		public static readonly DependencyProperty ZeroValueLinePropertiesProperty = DependencyProperty.Register
			(
				"ZeroValueLineProperties",
				typeof(LineProperties),
				typeof(RealAxis),
				new FrameworkPropertyMetadata
					(
						new LineProperties(Brushes.Gray, 2, LineStyle.Solid),
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);

		/// <summary>
		/// Specifies the grid-line style to draw at the zero value point
		/// </summary>

		[Category("Appearance")]
		[Description("Specifies the grid-line style to draw at the zero value point.")]
		public LineProperties ZeroValueLineProperties
		{
			get	{ return (LineProperties)GetValue(ZeroValueLinePropertiesProperty); }
			set	{ SetValue(ZeroValueLinePropertiesProperty, value); }
		}

		/// <summary>
		/// Used by this class and its subclasses to hold the interval between two
		/// adjacent ticks
		/// </summary>
		protected double m_interval;

		/// <summary>
		/// Used by this class and its subclasses to hold the start value of the selected
		/// view in real terms
		/// </summary>
		protected double m_orderedstart;
		/// <summary>
		/// Used by this class and its subclasses to hold the end value of the selected
		/// view in real terms
		/// </summary>
		protected double m_orderedend;

		/// <summary>
		/// Used by this class and its subclasses to hold the number of ticks
		/// </summary>
		protected int m_numberticks;

		/// <summary>
		/// Used by this class and its subclasses to hold the tick axis positions
		/// </summary>
		protected double[] m_tickaxispositions;
		/// <summary>
		/// Used by this class and its subclasses to hold the tick values
		/// </summary>
		protected double[] m_tickvalues;
		/// <summary>
		/// Used by this class and its subclasses to hold the tick label strings
		/// </summary>
		protected string[] m_ticklabels;

		/// <summary>
		/// The number of tick points to plot
		/// </summary>

		public override int TickPointCount
		{
			get { return m_numberticks; }
		}

		/// <summary>
		/// The number of labels available
		/// </summary>
		
		public override int LabelledValueCount
		{
			get	{ return m_numberticks; }
		}

		/// <summary>
		/// Returns the axis position for tick n (0.0..1.0)
		/// </summary>
		/// <param name="n">The tick index</param>
		/// <returns>The axis position</returns>

		public override double GetTickPointAxisPosition(int n)
		{
			return m_tickaxispositions[n];
		}

		/// <summary>
		/// Returns the axis position for tick label n (0.0..1.0)
		/// </summary>
		/// <param name="n">The tick/label index</param>
		/// <returns></returns>

		public override double GetLabelMidPointAxisPosition(int n)
		{			
			return GetTickPointAxisPosition(n);
		}

		/// <summary>
		/// Returns a label value as a string
		/// </summary>
		/// <param name="n">The index of the value returned</param>
		/// <returns></returns>
		public override string GetLabel(int n)
		{
			return m_ticklabels[n];
		}

		/// <summary>
		/// For a given value argument, return the value on the axis (a number which
		/// ultimately falls within 0.0-1.0 but returned value may fall outside that
		/// range).
		/// </summary>
		/// <param name="value">The value argument</param>
		/// <returns>The value on the axis, 0.0-1.0 or outside of that range</returns>

		public override double GetAxisValueOffset(double value)
		{
			// A zero-width range would divide by zero, so every value maps to the axis start.
			if (m_orderedend==m_orderedstart) return 0;

			return (value-m_orderedstart)/(m_orderedend-m_orderedstart);
		}

		/// <summary>
		/// Returns the LineProperties for tick n giving the look of the grid
		/// line to be drawn for the tick
		/// </summary>
		/// <param name="n">The index of the axis value 0..n</param>
		/// <returns>The line properties (null if no grid-line wanted)</returns>

		public override LineProperties GetGridLinePropertiesForTick(int n)
		{
			if (ZeroValueLineProperties==null)
				return GridLineProperties;

			// Exact zero test: only a tick whose generated value is exactly 0 gets the zero line.
			if (m_tickvalues[n]!=0)
				return GridLineProperties;

			return ZeroValueLineProperties;
		}

		/// <summary>
		/// For a given mouse position x,y relatvie to this control return
		/// the value of the data item that would be plotted at that given 
		/// point.
		/// </summary>
		/// <param name="x">The x treadout position</param>
		/// <param name="y">The y readout position</param>
		/// <returns></returns>

		public override Double? GetValueFromMousePosition(double x, double y)
		{
			double xf,yf,pos;

			xf=0;
			yf=0;

			if ((Orientation==ChartAxisOrientation.Left) || 
				(Orientation==ChartAxisOrientation.Right))
			{
				// A position outside the control, or a zero-sized control, has no value.
				if (y<0 || y>=ActualHeight || ActualHeight==0)
				{
					return null;
				}

				if ((Origin==ChartAxisOrigin.BottomLeft) ||
					(Origin==ChartAxisOrigin.BottomRight))
				{
					// Bottom-based origins run upward, so the fraction is inverted. y=0 on a
					// 200-high axis gives 1.0.
					xf=1.0-(y/ActualHeight);
				}
				else
				{
					xf=(y/ActualHeight);
				}
			}
			else
			{
				if (x<0 || x>=ActualWidth || ActualWidth==0)
				{
					return null;
				}

				if ((Origin==ChartAxisOrigin.BottomLeft) ||
					(Origin==ChartAxisOrigin.TopLeft))
				{
					xf=(x/ActualWidth);
				}
				else
				{
					xf=1.0-(x/ActualWidth);
				}
			}

			// Maps the screen fraction into the visible window first, then maps that into data
			// units.
			pos=ViewStart+xf*(ViewEnd-ViewStart);

			return m_orderedstart+(m_orderedend-m_orderedstart)*pos;
		}

		/// <summary>
		/// Used to measure the space required/minimumly needed for this control
		/// when rendered.
		/// </summary>
		/// <param name="constraint">The available space</param>
		/// <returns>The measured space</returns>

		protected override Size MeasureOverride(Size constraint)
		{
			// Start and end may be given in either order. The ticks always run from low to high.
			m_orderedstart=Math.Min(StartValue,EndValue);
			m_orderedend=Math.Max(StartValue,EndValue);

			double pos;
			// Data values at the visible window edges. With data 0..100 and a view of 0.2..0.5,
			// these are 20 and 50.
			double vsd=m_orderedstart+ViewStart*(m_orderedend-m_orderedstart);
			double ved=m_orderedstart+ViewEnd*(m_orderedend-m_orderedstart);

			int selecteddivisions;
			double pixelsperdivision;
			int numdivs;

			if (Orientation==ChartAxisOrientation.Bottom ||
				Orientation==ChartAxisOrientation.Top)
			{
				pixelsperdivision=PixelsPerDivisionX;
				// Target division count from the space offered. 400 px at 50 px each gives 8, then
				// it is clamped to between 2 and MaxDivisions.
				numdivs=(int)(constraint.Width/pixelsperdivision);
			}
			else
			{
				pixelsperdivision=PixelsPerDivisionY;
				numdivs=(int)(constraint.Height/pixelsperdivision);
			}

			if (numdivs<2)
				numdivs=2;
			if (numdivs>MaxDivisions)
				numdivs=MaxDivisions;

			double vst,vsb;
			long layer;
			byte maxdp;
			double viewdistance=ved-vsd;

			Maths.SelectAxisInterval((long)numdivs,vsd,ved,out vst,out vsb,out m_interval,out layer,out maxdp);

			// With a zero interval the tick loops would never advance, so the interval falls back
			// to the view distance.
			if (m_interval==0)
			{
				m_interval=viewdistance;
			}

			// The first pass only counts ticks so the arrays can be sized. The second pass must
			// use the same loop and the same bounds test, or the indexes run past the arrays.
			m_numberticks=0;
			for (pos=vst;m_interval>0 && pos<=vsb;pos+=m_interval)
			{
				if (pos<vsd || pos>ved)
					continue;

				m_numberticks++;
			}

			m_tickaxispositions=new double[m_numberticks];
			m_ticklabels=new string[m_numberticks];
			m_tickvalues=new double[m_numberticks];

			selecteddivisions=0;
			for (pos=vst;m_interval>0 && pos<=vsb;pos+=m_interval)
			{
				if (pos<vsd || pos>ved)
					continue;

				double tickvalue=(Math.Abs(pos)<m_interval/2)?0:pos;

				m_tickvalues[selecteddivisions]=tickvalue;

				// With a zero-width range, tick positions are left at their default of 0.
				if (m_orderedend!=m_orderedstart)
				{
					m_tickaxispositions[selecteddivisions]=
						(tickvalue-m_orderedstart)/(m_orderedend-m_orderedstart);
				}
	
				m_ticklabels[selecteddivisions]=string.Format("{0}",tickvalue);
			
				selecteddivisions++;
			}

			return dobasemeasure(constraint);
		}

		public RealAxis()
		{
		}
	}
}
