using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using EldaRix.UX.Validation;

namespace EldaRix.UX
{
    /// <summary>A TextBox for entering values in some other base such as octal or hexadecimal.</summary>
	public class IntegerOfBaseTextBox : ValidatorTextBox
    {
        #region Fields: Dependency Properties

        /// <summary>Dependency property for the value of the TextBox.</summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(long), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(0L, new PropertyChangedCallback(onvaluechanged)));

        /// <summary>Dependency property for the minimum allowed value of the TextBox.</summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(long), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(long.MinValue, new PropertyChangedCallback(ValidatorTextBox.onbindingpropertieschanged)));

        /// <summary>Dependency property for the maximum allowed value of the TextBox.</summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(long), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(long.MaxValue, new PropertyChangedCallback(ValidatorTextBox.onbindingpropertieschanged)));

        /// <summary>Dependency property for the base of the input value.</summary>
        public static readonly DependencyProperty BaseProperty =
            DependencyProperty.Register("Base", typeof(int), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(10, new PropertyChangedCallback(onbasechanged)));

        /// <summary>If true, leading zeros should be padded to the maximum length in characters.</summary>
        public static readonly DependencyProperty PadToMaximumProperty =
            DependencyProperty.Register("PadToMaximum", typeof(bool), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(false, new PropertyChangedCallback(onvaluechanged)));

        /// <summary>Dependency property for the message associated with the control when the
        /// value is outside the allowable range.</summary>
        public static readonly DependencyProperty IntegerOutOfRangeMessageProperty =
            DependencyProperty.Register("IntegerOutOfRangeMessage", typeof(string), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(null, new PropertyChangedCallback(ValidatorTextBox.onbindingpropertieschanged)));

        /// <summary>Dependency property for the message associated with the control when
        /// it has been put into an invalid state due to illegal input.</summary>
        public static readonly DependencyProperty InvalidFormatMessageProperty =
            DependencyProperty.Register("InvalidFormatMessage", typeof(string), typeof(IntegerOfBaseTextBox),
                new PropertyMetadata(null, new PropertyChangedCallback(ValidatorTextBox.onbindingpropertieschanged)));
        #endregion

        #region Properties

        /// <summary>Gets or sets the value.</summary>
        [Description("Current edited value."), Category("Content")]
        public long Value
        {
            // Setting Value goes through onvaluechanged, which rewrites ValidText in the current
            // Base.
            get { return (long)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>Gets or sets the minimum required value.</summary>
        public long Minimum
        {
            get { return (long)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>Gets or sets the maximum required value.</summary>
        [Description("The maximum allowable value for the integer."), Category("Content")]
        public long Maximum
        {
            get { return (long)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>Gets or sets the base.</summary>
        [Description("The number base of the input."), Category("Content")]
        public int Base
        {
            // Changing Base rebuilds the binding and reformats the current text from Value in the
            // new base.
            get { return (int)GetValue(BaseProperty); }
            set { SetValue(BaseProperty, value); }
        }

        /// <summary>If true, pad the value with leading zeros to the maximum number of
        /// characters indicated by the maximum value.</summary>
        [Description("If true, the value is padded with leading zeros to the number of digits indicated by the maximum value."), Category("Appearance")]
        public bool PadToMaximum
        {
            // Toggling this reruns valuechanged, but if the current text already parses to Value
            // it returns early, so existing padding is neither added nor removed.
            get { return (bool)GetValue(PadToMaximumProperty); }
            set { SetValue(PadToMaximumProperty, value); }
        }

        /// <summary>Gets or sets the message associated with the control when the value
        /// is outside the allowable range.</summary>
        [Description("The message to be associated with the control when the integer is less than minimum or greater than maximum value allowed."), Category("Behaviour")]
        public string IntegerOutOfRangeMessage
        {
            get { return (string)GetValue(IntegerOutOfRangeMessageProperty); }
            set { SetValue(IntegerOutOfRangeMessageProperty, value); }
        }

        /// <summary>Gets or sets the message associated with the control when invalid
        /// characters have been input.</summary>
        [Description("The message to be associated with the control when invalid characters have been entered."), Category("Behaviour")]
        public string InvalidFormatMessage
        {
            get { return (string)GetValue(InvalidFormatMessageProperty); }
            set { SetValue(InvalidFormatMessageProperty, value); }
        }
        #endregion

		#region Methods

        /// <summary>A static property changed callback used in the 
        /// <c>Value</c> and <c>PadToMaximum</c> dependency registrations.</summary>
        protected static void onvaluechanged(DependencyObject dob, DependencyPropertyChangedEventArgs e)
        {
            (dob as IntegerOfBaseTextBox).valuechanged();
        }

        /// <summary>Rebuilds the binding and reformats the text when <c>Base</c> changes.</summary>
        private static void onbasechanged(DependencyObject dob, DependencyPropertyChangedEventArgs e)
        {
            ValidatorTextBox.onbindingpropertieschanged(dob, e);
            (dob as IntegerOfBaseTextBox).valuechanged();
        }

        /// <summary>The non-static valuechanged callback.
        /// Update the displayed text as the value has changed.</summary>
        protected void valuechanged()
        {
			// Seeded one below Value so that, when ValidText cannot be parsed in the current base
			// (empty, stray characters, or a base change), the comparison below fails and the text
			// is rebuilt from Value.
			long oldvalue = Value - 1;
			try
			{ oldvalue = Convert.ToInt64(ValidText, Base); }
			catch {}

            // Update the text of ValidText if the value has changed.
			if(Value == oldvalue)
				return;
			
			// Otherwise, update the valid text
			string replacement = Convert.ToString(Value, Base).ToUpper();
			// Padding width is the digit count of Maximum in the current base, e.g. Maximum 255 in
			// base 16 is "ff", so a Value of 10 shows as "0A". A negative Maximum counts its minus
			// sign toward the width.
			if(PadToMaximum)
			{
				// Convert.ToString only accepts bases 2, 8, 10 and 16; any other Base throws here
				// and in the conversion above.
				string maxstring = Convert.ToString(Maximum, Base);
				replacement = replacement.PadLeft(maxstring.Length, '0');
			}
			
			// Assigning only when the text differs avoids a ValidText change that would feed back
			// through validtextchanged into Value.
			if(ValidText != replacement)
				ValidText = replacement;
		}
		
		/// <summary>Processes the validtextchanged event.
		/// Convert the ValidText to the value.</summary>
		protected override void validtextchanged()
		{
            // Update the value
			try
			{ Value = Convert.ToInt64(ValidText, Base); }
			catch {}
		}
		
		/// <summary>Update the ValidText property binding so that its properties reflect
        /// the object properties.</summary>
		protected override void updatebinding()
		{
			// Clear the binding
			BindingOperations.ClearBinding(this, TextBox.TextProperty);

			// The rule captures the current property values, so a change to Minimum, Maximum, Base
			// or either message has no effect until updatebinding runs again and builds a fresh
			// rule.
			IntegerOfBaseValidationRule rule = new IntegerOfBaseValidationRule();
			rule.Minimum = Minimum;
			rule.Maximum = Maximum;
			rule.Base = Base;
			rule.InvalidFormatMessage = InvalidFormatMessage;
			rule.OutOfRangeMessage = IntegerOutOfRangeMessage;

			// Text is bound to this control's own ValidText, so the validation rule sits between
			// typing and ValidText. Input the rule rejects does not reach ValidText, and Value
			// keeps its last good number.
			Binding binding = new Binding("ValidText");
			binding.Source = this;
			binding.Mode = BindingMode.TwoWay;
			binding.ValidationRules.Add(rule);
			// PropertyChanged validates on every keystroke rather than on loss of focus.
			binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			
			// Bind the text to the validated text.
			SetBinding(TextBox.TextProperty, binding);
		}
		#endregion

		#region Constructors
		/// <summary>Default constructor. Updates the control's validation.</summary>
        public IntegerOfBaseTextBox()
        {
            // Runs here because the property callbacks fire only on changes. A control whose
            // Minimum, Maximum, Base and messages keep their defaults would otherwise never have
            // its Text binding or rule set up.
            updatebinding();
        }
		#endregion

    }
}
