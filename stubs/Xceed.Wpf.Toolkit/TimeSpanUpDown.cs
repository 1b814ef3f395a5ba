// Stand-in for the Xceed WPF toolkit's TimeSpanUpDown: a time span typed as [d.]hh:mm:ss,
// stepped a second at a time.
using System;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Prints the value in the invariant [d.]hh:mm:ss form but parses with the current culture.
    /// Each step is one second, and an empty value does not step.
    /// </summary>
    public class TimeSpanUpDown : UpDownBase<TimeSpan?>
    {
        static TimeSpanUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanUpDown), new FrameworkPropertyMetadata(typeof(TimeSpanUpDown)));
        }

        protected override TimeSpan? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) { return null; }
            return TimeSpan.Parse(text, CultureInfo.CurrentCulture);
        }

        protected override string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString() : string.Empty;
        }

        protected override void OnIncrement()
        {
            if (Value.HasValue) { Value = Value.Value.Add(TimeSpan.FromSeconds(1)); }
        }

        protected override void OnDecrement()
        {
            if (Value.HasValue) { Value = Value.Value.Subtract(TimeSpan.FromSeconds(1)); }
        }

        protected override int CompareValues(TimeSpan? a, TimeSpan? b)
        {
            return a.Value.CompareTo(b.Value);
        }
    }
}
