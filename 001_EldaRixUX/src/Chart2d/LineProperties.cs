using System.Windows;
using System.Windows.Media;
using EldaRix.ViewModel;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// Describes the line properties of the pen to draw with.
	/// </summary>
	public class LineProperties : ViewModelBase
	{
		/// <summary>
		/// The actual brush to draw with.
		/// </summary>
		protected Brush m_fill;

		/// <summary>
		/// The size of it.
		/// </summary>
		protected double m_width;

		/// <summary>
		/// The style of it.
		/// </summary>
		protected LineStyle m_style;

		/// <summary>
		/// What brush to draw the lines in.
		/// </summary>
		public Brush Fill
		{
			get { return m_fill; }
			// The pen is rebuilt before notifying, so listeners that read DrawingPen on Fill
			// changes see the new brush.
			set { m_fill = value; newpen(); NotifyPropertyChanged("Fill"); }
		}

		/// <summary>
		/// What to make the width of the lines.
		/// </summary>
		public double Width
		{
			get { return m_width; }
			// IndicatorWidth is derived from Width, so it is notified here as well. For example, a
			// width of 2.0 gives an indicator width of 3.0.
			set { m_width = value; newpen(); NotifyPropertyChanged("Width"); NotifyPropertyChanged("IndicatorWidth"); }
		}

		/// <summary>
		/// Gets the width of the indicator.
		/// </summary>
		public double IndicatorWidth
		{
			// The indicator is drawn one unit wider than the line itself.
			get { return Width + 1.0; }
		}

		/// <summary>
		/// Gets or sets the style of the line.
		/// </summary>
		public LineStyle Style
		{
			get { return m_style; }
			set { m_style = value; newpen(); NotifyPropertyChanged("Style"); }
		}

		/// <summary>
		/// Gets the drawing pen
		/// </summary>
		public Pen DrawingPen { get; protected set; }

		/// <summary>
		/// Creates a new LineProperties element with defaults.
		/// </summary>
		/// <remarks>
		/// Defaults to 1.0px solid black.
		/// </remarks>
		public LineProperties()
		{
			m_fill = Brushes.Black;
			m_width = 1.0;
			m_style = LineStyle.Solid; 

			// The pen must be built here, or DrawingPen would be null until a property is first
			// set.
			newpen();
		}

		/// <summary>
		/// Creates a new LineProperties element with a specified brush.
		/// </summary>
		/// <param name="fill">What brush to draw with.</param>
		/// <remarks>
		/// Defaults to 1.0px solid if specified.
		/// </remarks>
		public LineProperties(Brush fill)
		{
			m_fill = fill;
			m_width = 1.0;
			m_style = LineStyle.Solid;

			newpen();
		}

		/// <summary>
		/// Creates a new LineProperties element with a specified brush and width.
		/// </summary>
		/// <param name="fill">What brush to draw with.</param>
		/// <param name="width">The width of the pen.</param>
		/// <remarks>
		/// Defaults to solid if specified.
		/// </remarks>
		public LineProperties(Brush fill, double width)
		{
			m_fill = fill;
			m_width = width;
			m_style = LineStyle.Solid;

			newpen();
		}

		/// <summary>
		/// Creates a new LineProperties element with a specified brush, width and style.
		/// </summary>
		/// <param name="fill">What brush to draw with.</param>
		/// <param name="width">The width of the pen.</param>
		/// <param name="style">The style of the pen.</param>
		public LineProperties(Brush fill, double width, LineStyle style)
		{
			m_fill = fill;
			m_width = width;
			m_style = style;

			newpen();
		}

		/// <summary>
		/// Creates a new LineProperties element with a specified brush and style.
		/// </summary>
		/// <param name="fill">What brush to draw with.</param>
		/// <param name="style">The style of the pen.</param>
		/// <remarks>
		/// Defaults to 1 if specified.
		/// </remarks>
		public LineProperties(Brush fill, LineStyle style)
		{
			m_fill = fill;
			m_width = 1.0;
			m_style = style;

			newpen();
		}

		#region private interface

		/// <summary>
		/// Generates a new pen.
		/// </summary>
		protected void newpen()
		{
			// A new Pen object is created on every change rather than modifying the existing one.
			// Anyone holding the old pen keeps the old look.
			DrawingPen = new Pen(Fill, Width);
			
			// Any style other than Dash or Dot falls through with no dash pattern and is drawn
			// solid.
			switch (Style)
			{
				// The dash array is scaled by the pen thickness. For example, a width of 2 gives
				// dashes 4 units long with 4-unit gaps.
				case LineStyle.Dash : DrawingPen.DashStyle = new DashStyle(new double[] { 2.0, 2.0 }, 0.0); break;
				// Dot draws one unit on and three units off, also scaled by the pen width.
				case LineStyle.Dot : DrawingPen.DashStyle = new DashStyle(new double[] { 1.0, 3.0 }, 0.0); break;
			}
			NotifyPropertyChanged("DrawingPen");
		}

		#endregion private interface
	}
}
