#region Using directives

using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

#endregion

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// ChartAxis_Fixed class for coding FixedAxis axis presentation.
	/// </summary>
	public class FixedAxis:ChartAxis
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register
			(
				"Data",
				typeof(ChartData),
				typeof(FixedAxis),
				new FrameworkPropertyMetadata
					(
						null,
						FrameworkPropertyMetadataOptions.AffectsMeasure
					)
			);

		/// <summary>
		/// Collection of data-nodes to plot on the axis
		/// </summary>
		///
		[Category("Data")]
		[Description("Collection of data-nodes to plot on the axis.")]
		public ChartData Data
		{
			get	{ return (ChartData)GetValue(DataProperty); }
			set	{ SetValue(DataProperty, value); }
		}
	
		public static readonly DependencyProperty BarModeProperty = DependencyProperty.Register
			(
				"BarMode",
				typeof(bool),
				typeof(FixedAxis),
				new FrameworkPropertyMetadata
					(
						false,
						FrameworkPropertyMetadataOptions.AffectsMeasure
					)
			);

		/// <summary>
		/// If true the ticks span the gap between the labels
		/// providing the labels generally wrap the gap area
		/// </summary>
		///
		[Category("Appearance")]
		[Description("If true, the space between ticks is a labelled column. Used for bar-charts.")]
		public bool BarMode
		{
			get	{ return (bool)GetValue(BarModeProperty); }
			set	{ SetValue(BarModeProperty, value); }
		}

		/// <summary>
		/// Returns the number of tick points available to tick this axis
		/// </summary>

		public override int TickPointCount  
		{
			get 
			{ 
				if (Data==null)
					return 0;

				// In bar mode, ticks mark column edges, so N items need N+1 ticks.
				if (BarMode==false)
					return Data.Count;

				return Data.Count+1;
			}
		}

		/// <summary>
		/// The number of labels available
		/// </summary>
		
		public override int LabelledValueCount
		{
			get
			{
				if (Data==null)
					return 0;

				return Data.Count;
			}
		}

		/// <summary>
		/// Returns a position by value as this axis centre point when set to BarMode=false.
		/// When BarMode is true, this is the position that the Ticks get plotted at, which
		/// is the boundary between labels rather than the centre of the label
		/// </summary>
		/// <param name="n">The axis value index 0..n</param>
		/// <returns>The position on the axis (0.0-1.0)</returns>
		///
		
		public override double GetTickPointAxisPosition(int n)
		{
			int npts=TickPointCount;

			if (npts<=1 || n>=npts)
				return 0;

			// Spreads ticks evenly from 0 to 1. 5 ticks land at 0, 0.25, 0.5, 0.75 and 1.
			return (double)n/(double)(npts-1);
		}

		/// <summary>
		/// Returns a position by label as this axis centre point when set to BarMode=false.
		/// If BarMode is true, this position is where the label appears in the space
		/// between ticks, such as if you wanted the label as a Bar Chart title
		/// </summary>
		/// <param name="n">The axis value index 0..n</param>
		/// <returns>The position on the axis (0.0-1.0)</returns>
		
		public override double GetLabelMidPointAxisPosition(int n)
		{
			int nl,spaces;

			if (BarMode==false)
				return GetTickPointAxisPosition(n);

			nl=LabelledValueCount;

			if (n<0 || n>=nl)
				return 0;

			// In bar mode the axis is split into 2N half-columns and label n sits at half-column
			// 2n+1. With N=3, labels land at 1/6, 1/2 and 5/6, midway between ticks.
			spaces=(nl+1)*2-1;

			return (double)(n*2+1)/(double)(spaces-1);
		}

		/// <summary>
		/// Returns a label value as a string
		/// </summary>
		/// <param name="n">The index of the value returned</param>
		/// <returns></returns>

		public override string GetLabel(int n)
		{
			if (Data==null)
				return null;

			if (n<0 || n>=LabelledValueCount)
				return null;

			return Data[n].Text;
		}

		/// <summary>
		/// Return true if the label is to be show, false if not,
		/// applying the count check
		/// </summary>
		/// <param name="n">The label index</param>
		/// <returns></returns>

		public override bool IsLabelShown(int n)
		{
			if ((n%m_labeldisplaymod)!=0)
				return false;
			
			return true;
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
			//
			// Crude non-numeric dependent axis
			//
			return 0;
		}

		/// <summary>
		/// Used by this class to calculate what labels should be displayed
		/// </summary>
		protected int m_labeldisplaymod;

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			double realsize,maxsize;

			if ((Orientation==ChartAxisOrientation.Left) || 
				(Orientation==ChartAxisOrientation.Right))
			{
				maxsize=arrangeBounds.Height;
				realsize=m_largestlabelsize.Height*LabelledValueCount;
			}
			else
			{
				maxsize=arrangeBounds.Width;
				realsize=m_largestlabelsize.Width*LabelledValueCount;
			}

			// Same thinning rule as RegionAxis: the label step is the overflow ratio rounded up,
			// or 1 when everything fits or no size was given.
			if (realsize<=maxsize || maxsize<=0)
			{
				m_labeldisplaymod=1;
			}
			else
			{
				m_labeldisplaymod=(int)(realsize/maxsize)+1;
			}
				
			Size size=base.ArrangeOverride(arrangeBounds);
			return size;
		}
		
		protected override void OnRender(DrawingContext drawingContext)
		{		
			base.OnRender(drawingContext);
		}

		public FixedAxis():base()
		{
			m_labeldisplaymod=1;
		}
	}
}
