/*
 * Declares a WPF control that carries the display settings for one recorded channel: the line
 * style used to draw it on the graph, its title, its current value as text, whether the graph
 * background is light, and whether the value is new. Each property is a dependency property, so
 * styles, templates and data bindings can set and observe it; the class holds no other state or
 * logic.
 */
namespace EldaRix.UX.Logging
{
   using EldaRix.UX.Chart2d;

   using System.ComponentModel;
   using System.Windows;
   using System.Windows.Controls;

   public class RecordedChannelController : Control
   {
      #region Public Visible Properties (on WPF)
      /// <summary>
      /// The CLR accessors here only forward to GetValue and SetValue; WPF bindings and styles
      /// write the dependency property directly, so logic added to these setters would not run for
      /// them.
      /// </summary>
      [Description("A description of the line used to draw this channel on the graph.")]
      [Category("Content")]
      public LineProperties LineTemplate
      {
         get { return (LineProperties)this.GetValue(RecordedChannelController.LineTemplateProperty); }
         set { this.SetValue(RecordedChannelController.LineTemplateProperty, value); }
      }
      /// <summary>
      /// The default LineProperties is built once at registration, so controllers that never set
      /// LineTemplate all read that same instance.
      /// </summary>
      public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(LineProperties), typeof(RecordedChannelController), new UIPropertyMetadata(new LineProperties()));

      [Category("Content"), Description("The title of the channel.")]
      public string Title
      {
         get { return (string)this.GetValue(RecordedChannelController.TitleProperty); }
         set { this.SetValue(RecordedChannelController.TitleProperty, value); }
      }
      public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(RecordedChannelController), new UIPropertyMetadata(null));

      [Category("Content")]
      [Description("The data value of the channel at the current time point.")]
      public string Value
      {
         get { return (string)this.GetValue(RecordedChannelController.ValueProperty); }
         set { this.SetValue(RecordedChannelController.ValueProperty, value); }
      }
      /// <summary>
      /// Value is held as a string, so callers format the number before setting it; like Title it
      /// starts as null.
      /// </summary>
      public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(RecordedChannelController), new UIPropertyMetadata(null));

      [Category("Content"), Description("If true the data is graphed on a white or light background. If false it is graphed on a black or dark background.")]
      public bool IsLightGraphBackground
      {
         get { return (bool)this.GetValue(RecordedChannelController.IsLightGraphBackgroundProperty); }
         set { this.SetValue(RecordedChannelController.IsLightGraphBackgroundProperty, value); }
      }
      /// <summary>
      /// Defaults to false, the dark background case.
      /// </summary>
      public static readonly DependencyProperty IsLightGraphBackgroundProperty = DependencyProperty.Register("IsLightGraphBackground", typeof(bool), typeof(RecordedChannelController), new UIPropertyMetadata(false));

      [Category("Content"), Description("If true the current value is a new value.")]
      public bool IsNewValue
      {
         get { return (bool)this.GetValue(RecordedChannelController.IsNewValueProperty); }
         set { this.SetValue(RecordedChannelController.IsNewValueProperty, value); }
      }
      /// <summary>
      /// Defaults to true, so a newly created controller reports its value as new until it is told
      /// otherwise.
      /// </summary>
      public static readonly DependencyProperty IsNewValueProperty = DependencyProperty.Register("IsNewValue", typeof(bool), typeof(RecordedChannelController), new UIPropertyMetadata(true));
      #endregion
   }
}
