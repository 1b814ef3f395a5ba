// Stand-in for the Xceed WPF toolkit: the base of its spinner controls, a text box with up and
// down buttons holding a nullable value between a minimum and a maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Keeps a nullable Value, clamped by coercevalue to Minimum and Maximum whenever either is not
    /// null, and mirrors it into PART_TextBox. Text is committed when the box loses focus or Enter
    /// is pressed. Text that throws FormatException or OverflowException keeps the old Value, and
    /// the box is rewritten either way. The template's buttons and the Up and Down keys call the
    /// subclass's step methods. Each change of Value rewrites the text and raises the bubbling
    /// ValueChanged with the old and new values. A change of any limit, the default or its display
    /// flag coerces Value again and redraws the text.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public abstract class UpDownBase<T> : Control
    {
        private TextBox m_textbox;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onvaluechanged, coercevalue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), onlimitchanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), onlimitchanged));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), onlimitchanged));

        public static readonly DependencyProperty DisplayDefaultValueOnEmptyTextProperty = DependencyProperty.Register("DisplayDefaultValueOnEmptyText", typeof(bool), typeof(UpDownBase<T>),
            new PropertyMetadata(false, onlimitchanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T DefaultValue
        {
            get { return (T)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public bool DisplayDefaultValueOnEmptyText
        {
            get { return (bool)GetValue(DisplayDefaultValueOnEmptyTextProperty); }
            set { SetValue(DisplayDefaultValueOnEmptyTextProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract T ConvertTextToValue(string text);

        protected abstract string ConvertValueToText();

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        /// <summary>
        /// Less than zero when a is below b; values without a limit (null) are never compared.
        /// </summary>
        protected abstract int CompareValues(T a, T b);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_textbox != null)
            {
                m_textbox.LostKeyboardFocus -= ontextboxlostfocus;
                m_textbox.KeyDown -= ontextboxkeydown;
            }
            m_textbox = GetTemplateChild("PART_TextBox") as TextBox;
            if (m_textbox != null)
            {
                m_textbox.LostKeyboardFocus += ontextboxlostfocus;
                m_textbox.KeyDown += ontextboxkeydown;
            }
            ButtonBase up = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            if (up != null) { up.Click += delegate { OnIncrement(); }; }
            ButtonBase down = GetTemplateChild("PART_DecreaseButton") as ButtonBase;
            if (down != null) { down.Click += delegate { OnDecrement(); }; }
            updatetext();
        }

        private void ontextboxlostfocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            committext();
        }

        private void ontextboxkeydown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) { committext(); }
            else if (e.Key == Key.Up) { OnIncrement(); e.Handled = true; }
            else if (e.Key == Key.Down) { OnDecrement(); e.Handled = true; }
        }

        private void committext()
        {
            T value;
            try { value = ConvertTextToValue(m_textbox.Text); }
            catch (FormatException) { value = Value; }
            catch (OverflowException) { value = Value; }
            Value = value;
            updatetext();
        }

        private void updatetext()
        {
            if (m_textbox == null) { return; }
            if (Value == null && DisplayDefaultValueOnEmptyText && DefaultValue != null)
            {
                // The default is only shown: Value stays empty.
                m_textbox.Text = Convert.ToString(DefaultValue, CultureInfo.CurrentCulture);
            }
            else
            {
                m_textbox.Text = ConvertValueToText();
            }
        }

        private static object coercevalue(DependencyObject d, object basevalue)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            T value = (T)basevalue;
            if (value == null) { return basevalue; }
            if (control.Minimum != null && control.CompareValues(value, control.Minimum) < 0) { return control.Minimum; }
            if (control.Maximum != null && control.CompareValues(value, control.Maximum) > 0) { return control.Maximum; }
            return basevalue;
        }

        private static void onvaluechanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            control.updatetext();
            RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue);
            args.RoutedEvent = ValueChangedEvent;
            control.RaiseEvent(args);
        }

        private static void onlimitchanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            control.CoerceValue(ValueProperty);
            control.updatetext();
        }
    }
}
