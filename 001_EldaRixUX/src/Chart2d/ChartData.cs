using System.Windows.Media;
using System.Collections.ObjectModel;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// Represents a series of chart data.
	/// </summary>
	public class ChartData : ObservableCollection<ChartDataNode>
	{
		/// <summary>
		/// The line colours used to draw this trace.
		/// </summary>
		public LineProperties TraceLineProperties { get; set; }

		/// <summary>
		/// The brush colour to fill the area between the lines with.
		/// </summary>
		public Brush TraceAreaBrush { get; set; }

		/// <summary>
		/// Gets or sets the marker properties to show for this piece of data.
		/// </summary>
		public ChartMarkerProperties MarkerProperties { get; set; }

		/// <summary>
		/// Create a default data set.
		/// </summary>
		public ChartData()
		{
			// Each series gets its own LineProperties, defaulting to a solid black line 1 unit
			// wide.
			TraceLineProperties = new LineProperties();
			// A null area brush and null markers mean that no fill and no marker properties are
			// set until they are assigned.
			TraceAreaBrush = null;
			MarkerProperties = null;
		}
	}
}
