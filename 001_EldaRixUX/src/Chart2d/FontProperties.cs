using System.Windows;
using System.Windows.Media;
using EldaRix.ViewModel;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// Provides the font properties of text displayed.
	/// </summary>
	public class FontProperties
	{
		/// <summary>
		/// What font of to use to draw.
		/// </summary>
		public FontFamily Family { get; set; }

		/// <summary>
		/// The size of the font use to draw.
		/// </summary>
		public double Size { get; set; }

		/// <summary>
		/// The brush to use to draw with.
		/// </summary>
		public Brush Fill { get; set; }

		/// <summary>
		/// The style of the font.
		/// </summary>
		public FontStyle Style { get; set; }

		/// <summary>
		/// Create a new font value.
		/// </summary>
		public FontProperties()
		{
			// The defaults follow the system menu font, so text tracks the system settings at the
			// time the object is constructed.
			Family = SystemFonts.MenuFontFamily;
			Size = SystemFonts.MenuFontSize;
			Style = SystemFonts.MenuFontStyle;
			// Fill is set to black because there is no matching system value to copy.
			Fill = Brushes.Black;
		}
	}
}
