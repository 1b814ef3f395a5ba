using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Given a variable it will set the result of the current test item. This is to be used for runtime determined
	/// test results only.
	/// </summary>
	[XmlType("setResultFromVar")]
	public class SetResultFromVarAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("input")]
		public string varInputFormat { get; set; }

		public TestResultFormat InputFormat
		{
			get { return GetEnum<TestResultFormat>(varInputFormat); }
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

			// The result needs a current item; outside one the action fails rather than being
			// ignored.
			if (Context.Item == null)
			{
				throw new TestScriptActionException(this, Context, "No current test to set result to.");
			}

			string value = Context.GetValue(Key);

			TestResultFormat inputFormat = InputFormat;

			long longResult;

			switch (inputFormat)
			{
				case TestResultFormat.Decimal:
					// Numeric formats are parsed to a long first, so a fractional input cannot
					// keep its fraction here.
					longResult = GetDec64(value);

					SetResult((double)longResult);

					break;

				case TestResultFormat.Binary:
					longResult = GetBin64(value);

					SetResult((double)longResult);

					break;

				case TestResultFormat.Hexadecimal:
					longResult = GetHex64(value);

					SetResult((double)longResult);

					break;

				case TestResultFormat.Boolean:
					// Boolean results are set as text, not as a number.
					bool result = GetBool(value);

					SetResult(result.ToString());

					break;

				case TestResultFormat.Scaled:
					// Note it will be handled as a double as it isn't a binary/hex result.
					double dblResult = GetDouble(value);

					SetResult(dblResult);

					break;

				default:
					// Other formats keep the raw text as the result, and also fill the numeric
					// values when it parses as a double. The text is set last, as the ActualValue
					// setter replaces it with the number.
					if (double.TryParse(value, out dblResult))
					{
						Context.Item.ActualValue = dblResult;
						// The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
						Context.Item.ActualDecimalValue = (long)dblResult;
					}

					SetResult(value);

					break;
			}
		}

		#endregion
	}
}
