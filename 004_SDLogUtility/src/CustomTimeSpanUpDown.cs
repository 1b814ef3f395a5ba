/*
 * A WPF time-span spinner that shows its value as "+Hh : Mm : Ss", reads typed text back by taking
 * the first three runs of digits as hours, minutes and seconds, and makes the up/down buttons step
 * the hour, minute or second part depending on where the caret sits in the template's text box.
 * OnApplyTemplate supplies that text box. Until it has run, or while the text can't be split, the
 * last part chosen is reused, starting with minutes.
 */
namespace SDLogUtility
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Xceed.Wpf.Toolkit;

    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class CustomTimeSpanUpDown : TimeSpanUpDown
    {
        private TextBox textBox;
        /// <summary>
        /// Holds the part chosen by the last caret lookup, so that a lookup that can't read the
        /// caret repeats the previous step size.
        /// </summary>
        private TimePart? m_lastTimePart = TimePart.Minute;

        private enum TimePart { Hour, Minute, Second };

        public override void OnApplyTemplate()
        {
            this.textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
            base.OnApplyTemplate();
        }

        protected override TimeSpan? ConvertTextToValue(string text)
        {
            TimeSpan? returnValue = null;

            if (string.IsNullOrEmpty(text))
            {
                return returnValue;
            }

            // A run of digits is stored only when a non-digit ends it. Text that ends in a digit
            // therefore yields one number fewer. For example, "1:2:3" gives two numbers and
            // returns null.
            int numberCounter = 0;
            string[] time = new string[3];
            System.Text.StringBuilder charNumber = new System.Text.StringBuilder();
            for (int counter = 0; counter < text.Length; counter++)
            {
                if ((text[counter] >= '0') && (text[counter] <= '9'))
                {
                    charNumber.Append(text[counter]);
                }

                else
                {
                    if (charNumber.Length > 0)
                    {
                        time[numberCounter++] = charNumber.ToString();
                    }

                    charNumber = new System.Text.StringBuilder();
                }

                // Stop at the third number so the three-slot array is never overrun.
                if (numberCounter == 3)
                {
                    break;
                }
            }

            if (numberCounter == 3)
            {
                // A digit run too long for an int makes Convert.ToInt32 throw here.
                returnValue = new TimeSpan(Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]));
            }

            return returnValue;
        }

        protected override string ConvertValueToText()
        {
            System.Text.StringBuilder returnValue;
            if (!this.Value.HasValue)
            {
                return string.Empty;
            }

            returnValue = new System.Text.StringBuilder();
            returnValue.Append("+");
            // Only the Hours, Minutes and Seconds components are written, so days and milliseconds
            // are not shown. A span of one day and two hours displays as "+2h : 0m : 0s".
            returnValue.Append(this.Value.Value.Hours.ToString());
            returnValue.Append("h : ");
            returnValue.Append(this.Value.Value.Minutes.ToString());
            returnValue.Append("m : ");
            returnValue.Append(this.Value.Value.Seconds.ToString());
            returnValue.Append("s");
            return returnValue.ToString();
        }
        private TimePart? getTimePart()
        {
            if (!this.Value.HasValue)
            {
                return m_lastTimePart;
            }

            if (this.textBox == null)
            {
                return m_lastTimePart;
            }

            if (this.textBox.Text == null)
            {
                return m_lastTimePart;
            }

            // Caret index 0, a missing value, or text without two distinct colons all leave the
            // previous part unchanged.
            if (this.textBox.CaretIndex == 0)
            {
                return m_lastTimePart;
            }

            int indexFirstColumn = this.textBox.Text.IndexOf(':');

            if (indexFirstColumn < 0)
            {
                return m_lastTimePart;
            }

            int index2ndColumn = this.textBox.Text.LastIndexOf(':');

            if (index2ndColumn <= indexFirstColumn)
            {
                return m_lastTimePart;
            }

            // With the text "+1h : 2m : 3s" the colons are at 4 and 9. Caret 2 gives Hour, caret 7
            // gives Minute, and caret 10 gives Second.
            m_lastTimePart = TimePart.Minute;

            if (this.textBox.CaretIndex < indexFirstColumn)
            {
                m_lastTimePart = TimePart.Hour;
            }

            if (this.textBox.CaretIndex >= index2ndColumn)
            {
                m_lastTimePart = TimePart.Second;
            }

            return m_lastTimePart;
        }

        protected override void OnIncrement()
        {
            if (this.Value.HasValue)
            {
                switch (this.getTimePart())
                {
                    case TimePart.Hour:
                        this.Value = this.Value.Value.Add(TimeSpan.FromHours(1));
                        break;

                    case TimePart.Second:
                        this.Value = this.Value.Value.Add(TimeSpan.FromSeconds(1));
                        break;

                    // Minute and a null part both land here, so minutes are the fallback step.
                    default:
                        this.Value = this.Value.Value.Add(TimeSpan.FromMinutes(1));
                        break;
                }
            }
        }

        protected override void OnDecrement()
        {
            if (this.Value.HasValue)
            {
                switch (this.getTimePart())
                {
                    case TimePart.Hour:
                        this.Value = this.Value.Value.Subtract(TimeSpan.FromHours(1));
                        break;

                    case TimePart.Second:
                        this.Value = this.Value.Value.Subtract(TimeSpan.FromSeconds(1));
                        break;

                    default:
                        this.Value = this.Value.Value.Subtract(TimeSpan.FromMinutes(1));
                        break;
                }

            }
        }
    }
}
