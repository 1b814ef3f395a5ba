#region Using directives

using System;
using System.Windows;
using System.ComponentModel;

#endregion

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// Summary description for TimeAxis.
	/// </summary>
	public class TimeAxis:RealAxis
	{
		static TimeAxis()
		{
			// Time labels are longer than plain numbers, so horizontal time axes default to wider
			// divisions.
			RealAxis.PixelsPerDivisionXProperty.OverrideMetadata
				(
					typeof(TimeAxis),
					new FrameworkPropertyMetadata
					(
						150.0, 
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
				);
		}

		/// <summary>
		/// Base unit of the axis representation
		/// </summary>
		public static readonly DependencyProperty BaseUnitProperty = DependencyProperty.Register
			(
				"BaseUnit",
				typeof(Maths.TimeAxisUnit),
				typeof(TimeAxis),
				new FrameworkPropertyMetadata
					(
						Maths.TimeAxisUnit.Seconds,
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);


		/// <summary>
		/// Base time unit of the axis representation
		/// </summary>

		[Category("Data")]
		[Description("Unit used for axis scale.")]
		public Maths.TimeAxisUnit BaseUnit
		{
			get	{ return (Maths.TimeAxisUnit)GetValue(BaseUnitProperty); }
			set	{ SetValue(BaseUnitProperty, value); }
		}
		
		public static readonly DependencyProperty SmallestUnitProperty = DependencyProperty.Register
			(
				"SmallestUnit",
				typeof(Maths.TimeAxisUnit),
				typeof(TimeAxis),
				new FrameworkPropertyMetadata
					(
						Maths.TimeAxisUnit.Seconds,
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);


		/// <summary>
		/// The smallest valid unit for the axis (used in conjunction with BaseUnit)
		/// </summary>

		[Category("Data")]
		[Description("Smallest valid unit for the axis.")]
		public Maths.TimeAxisUnit SmallestUnit
		{
			get	{ return (Maths.TimeAxisUnit)GetValue(SmallestUnitProperty); }
			set	{ SetValue(SmallestUnitProperty, value); }
		}
		
		public static readonly DependencyProperty RelativeScalingProperty = DependencyProperty.Register
			(
				"RelativeScaling",
				typeof(bool),
				typeof(TimeAxis),
				new FrameworkPropertyMetadata
					(
						false,
						FrameworkPropertyMetadataOptions.AffectsMeasure | 
						FrameworkPropertyMetadataOptions.AffectsParentMeasure |
						FrameworkPropertyMetadataOptions.AffectsRender
					)
			);


		/// <summary>
		/// If true the axis cycles as a continuous scale rather than
		/// providing 'between levels' information. May be used to
		/// highlight that the axis is only true for what point is
		/// currently viewable and not for whole range.
		/// </summary>

		[Category("Data")]
		[Description("If true, only a single unit value is shown that cycles relative to another axis on which the lower resolution unit information is shown.")]
		public bool RelativeScaling
		{
			get	{ return (bool)GetValue(RelativeScalingProperty); }
			set	{ SetValue(RelativeScalingProperty, value); }
		}
		
		/// <summary>
		/// Time unit the axis is currently at
		/// </summary>
		
		protected Maths.TimeAxisUnit m_currentunits;
		/// <summary>
		/// Largest time unit visible by the axis
		/// </summary>
		
		protected Maths.TimeAxisUnit m_largestunit;

		protected override Size MeasureOverride(Size constraint)
		{
			m_orderedstart=Math.Min(StartValue,EndValue);
			m_orderedend=Math.Max(StartValue,EndValue);

			double pos;
			double vsd=m_orderedstart+ViewStart*(m_orderedend-m_orderedstart);
			double ved=m_orderedstart+ViewEnd*(m_orderedend-m_orderedstart);

			// Works out the largest time unit across the whole data range, for use in label
			// formatting.
			m_largestunit=Maths.GetLargestTimeUnitRequired(BaseUnit,m_orderedstart,m_orderedend);

			int selecteddivisions;
			double pixelsperdivision;
			int numdivs;

			if (Orientation==ChartAxisOrientation.Bottom ||
				Orientation==ChartAxisOrientation.Top)
			{
				pixelsperdivision=PixelsPerDivisionX;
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

			double viewdistance=ved-vsd;
			double vst,vsb;
			long layer;

			// Both the interval and the unit it is expressed in come from the time-aware
			// selection, which also sets m_currentunits.
			Maths.SelectTimeAxisInterval((long)numdivs,BaseUnit,vsd,ved,out vst,out vsb,out m_interval,out layer,out m_currentunits);

			// With a zero interval the tick loops would never advance, so the interval falls back
			// to the view distance.
			if (m_interval==0)
			{
				m_interval=viewdistance;
			}

			// This counting pass must match the fill loop below exactly, so the arrays get one
			// entry per visible tick.
			m_numberticks=0;
			for (pos=vst;pos<=vsb;pos+=m_interval)
			{
				if (pos<vsd || pos>ved)
					continue;

				m_numberticks++;
			}

			//
			// Do not display larger units if in Relative scaling mode
			//

			selecteddivisions=0;
			Maths.TimeAxisUnit textlargest=m_currentunits;
			// In relative mode, labels go no higher than the current unit, so the larger units are
			// left to another axis.
			Maths.TimeAxisUnit largestrequired=RelativeScaling ? m_currentunits : m_largestunit;

			m_tickaxispositions=new double[m_numberticks];
			m_ticklabels=new string[m_numberticks];
			m_tickvalues=new double[m_numberticks];

			for (pos=vst;pos<=vsb;pos+=m_interval)
			{
				if (pos<vsd || pos>ved)
					continue;

				m_tickvalues[selecteddivisions]=pos;

				if (m_orderedend!=m_orderedstart)
				{
					m_tickaxispositions[selecteddivisions]=
						(pos-m_orderedstart)/(m_orderedend-m_orderedstart);
				}

				double relvalue=pos;

				m_ticklabels[selecteddivisions]=
					Maths.TimeValueAsString(BaseUnit,relvalue,m_currentunits,m_largestunit,textlargest,largestrequired);
			
				selecteddivisions++;
			}

			return dobasemeasure(constraint);
		}

		/// <summary>
		/// Formats the given argument using the default formatting for this axis
		/// </summary>
		/// <param name="value">Value prepared for display</param>
		/// <returns>The formatted value (or highlight string)</returns>
		public override string GetDefaultFormattedValue(double value)
		{
			// Uses the base unit's symbol, indexed by the enum's integer value.
			return string.Format("{0:F} {1}",value,Maths.TimeUnitSymbols[(int)BaseUnit]);
		}

		public TimeAxis()
		{
		}
	}
}
