// Stand-in for the Xceed WPF toolkit's DateTimePicker: a date and time typed in the current
// culture's format, stepped a minute at a time.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Parses and prints the value in the current culture. Each step adds or takes away one minute
    /// and does nothing while the value is empty.
    /// </summary>
    public class DateTimePicker : UpDownBase<DateTime?>
    {
        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        protected override DateTime? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) { return null; }
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString("G", CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override void OnIncrement()
        {
            if (Value.HasValue) { Value = Value.Value.AddMinutes(1); }
        }

        protected override void OnDecrement()
        {
            if (Value.HasValue) { Value = Value.Value.AddMinutes(-1); }
        }

        protected override int CompareValues(DateTime? a, DateTime? b)
        {
            return a.Value.CompareTo(b.Value);
        }
    }
}
