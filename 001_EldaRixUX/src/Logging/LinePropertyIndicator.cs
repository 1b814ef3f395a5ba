/*
 * A WPF control that shows the style of a line, set through one LineTemplate dependency property.
 * The default is a solid lime line of width 1.0. The property is marked AffectsRender, so setting
 * it causes a fresh render. The static constructor sets the default style key to this type, so the
 * control's look comes from a theme style keyed by LinePropertyIndicator.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EldaRix.UX.Logging
{
  public class LinePropertyIndicator: Control
  {
    public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register( nameof( LineTemplate ), typeof( Chart2d.LineProperties ), typeof( LinePropertyIndicator ),
      new FrameworkPropertyMetadata( new Chart2d.LineProperties( Brushes.Lime, 1.0, Chart2d.LineStyle.Solid ), FrameworkPropertyMetadataOptions.AffectsRender ) );
    [Description( "The template that describes the properties of the line to show.")]
    [Category( "Content" )]
    public Chart2d.LineProperties LineTemplate
    {
      get
      {
        return (Chart2d.LineProperties) GetValue( LineTemplateProperty );
      }
      set
      {
        SetValue( LineTemplateProperty, value );
      }
    }

    static LinePropertyIndicator()
    {
      DefaultStyleKeyProperty.OverrideMetadata( typeof( LinePropertyIndicator ), new FrameworkPropertyMetadata( typeof( LinePropertyIndicator ) ) );
    }
  }
}
