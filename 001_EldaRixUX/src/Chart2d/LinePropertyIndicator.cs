using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// A small ColourIndicator like control to denote the attributes of a line.
	/// </summary>
	public class LinePropertyIndicator : Control
	{
        /// <summary>
        /// The LineTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty LineTemplateProperty =
        DependencyProperty.Register("LineTemplate", typeof(LineProperties), typeof(LinePropertyIndicator),
        new FrameworkPropertyMetadata(new LineProperties()/*default value*/, FrameworkPropertyMetadataOptions.AffectsRender));		/// <summary>
        /// The Line property that describes this line.
		/// </summary>
		[  Category("Content")
		,  Description("The template that describes the properties of the line to show.")
		] 
		public LineProperties LineTemplate
		{
            // The default LineProperties in the metadata is one shared instance. Every indicator
            // that has not been assigned a template uses that same object.
            get { return (LineProperties)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
		}

		/// <summary>
		/// Static constructor.
		/// </summary>
        static LinePropertyIndicator()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinePropertyIndicator), new FrameworkPropertyMetadata(typeof(LinePropertyIndicator)));
        }
	}
}
