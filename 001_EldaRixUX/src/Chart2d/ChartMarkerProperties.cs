using System.Windows.Media;
using EldaRix.UX.Logging;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// Describes the colour values that a given ChartData element has.
	/// </summary>
	public class ChartMarkerProperties
	{
		/// <summary>
		/// What symbol to draw to mark that the event took place.
		/// </summary>
		public RecordedEventMarkerStyle Symbol { get; set; }

		/// <summary>
		/// The symbol size.
		/// </summary>
		public double Size { get; set; }

		/// <summary>
		/// Get the radius.
		/// </summary>
		public double Radius { get { return Size / 2.0; } }

		/// <summary>
		/// The colour marker is drawn in.
		/// </summary>
		public Brush MarkerBrush { get; set; }

		/// <summary>
		/// The pen that describes the thickness of the symbol marker.
		/// </summary>
		public Pen MarkerPen { get; set; }

		/// <summary>
		/// Generates default marker properties.
		/// </summary>
		public ChartMarkerProperties()
		{
		}

		/// <summary>
		/// Creates a new ChartMarkerProperties with the given colour and thickness.
		/// </summary>
		public ChartMarkerProperties(RecordedEventMarkerStyle symbol, System.Windows.Media.Color colour, double size, double thickness)
		{
			// The pen is built from the same brush, so the outline and fill share one colour.
			Symbol = symbol;
			MarkerBrush = new SolidColorBrush(colour);
			MarkerPen = new Pen(MarkerBrush, thickness);
			// Radius is derived from Size. For example, a size of 8 gives a radius of 4.
			Size = size;
		}
	}
}
