/*
 * Shifts a date-time stored in a context variable by a number of seconds and writes it back under
 * the same key. It writes the same yyyy-MM-dd HH:mm:ss.fff form it must be read in, so offsets can
 * be applied repeatedly.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Given a variable offsets it by a certain number of seconds.
	/// </summary>
	[XmlType("offsetDateTimeVar")]
	public class OffsetDateTimeVarAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("secs")]
		public string varSeconds { get; set; }

		public double Seconds
		{
			get { return GetDouble(varSeconds); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (!StringUtility.HasContent(Key))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid key for variable.");
			}

			if (Context.Item == null)
			{
				throw new TestScriptActionException(this, Context, "No current test to set variable from.");
			}

			string valueString = Context.GetValue(Key);

			DateTime valueDateTime;

			// Parsing is exact and culture-invariant, so a value missing the milliseconds or using
			// another separator fails with an action error rather than being guessed.
			if (!DateTime.TryParseExact(valueString, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out valueDateTime))
			{
				throw new TestScriptActionException(this, Context, string.Format("Variable {0} value {1} is not correct date-time format of yyyy-MM-dd HH:mm:ss.fff", Key, valueString));
			}

			//
			// Offset the date/time.
			// 

			DateTime offsetDateTime = valueDateTime + TimeSpan.FromSeconds(Seconds);

			// With secs 90, a time of 12:00:00.000 becomes 12:01:30.000; negative seconds move it
			// back.
			Context.SetValue(Key, offsetDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
		}

		#endregion
	}
}
