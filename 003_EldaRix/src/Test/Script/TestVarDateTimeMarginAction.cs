using System;
using System.Xml.Serialization;
using System.Globalization;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Test the reset time from a variable to see if it is the correct offset
	/// from the test item time stamp (the time of entering the 'result' text
	/// entry.  The variable value must be a local time in the format "yyyy-MM-dd HH:mm:ss.fff",
	/// and will be assumed to be a local time.  The test will pass if the time
	/// in the variable specified by the key is within the reset margin specified
	/// from the time of the 'result' text entry.  At the moment this is the only way
	/// to enter the result.
	/// </summary>
	[XmlType("testVarDateTimeMargin")]
	public class TestVarDateTimeMarginAction : TestScriptAction {
		[XmlAttribute("key")]
		public string varKey { get; set; }

		/// <summary>
		/// Gets the key to the variable.
		/// </summary>
		/// <value>The key to the varirable.</value>
		public string Key {
			get { return GetString(varKey); }
		}

		[XmlAttribute("margin")]
		public string varSeconds { get; set; }

		/// <summary>
		/// Gets the allowed margin in seconds.
		/// </summary>
		/// <value>The allowed margin in seconds.</value>
		public double Seconds {
			get { return GetDouble(varSeconds); }
		}

		/// <summary>Executes the test.</summary>
		/// <param name="context">Context. Test context for the test step.</param>
		/// <exception cref="TestScriptActionException">May be
		/// thrown when the test cannot be executed due to a fundamental
		/// problem with setup, e.g. a bad variable key.</exception>
		public override void Execute(TestContext context) {
			base.Execute(context);
			string actual = Context.GetValue(Key);
			string tested = null;
			// A missing item leaves the tested text null, which fails to parse below and aborts
			// the step.
			if (Context.Item != null)
				tested = Context.Item.ActualResultText;
			DateTime varTime;
			// An exact format with the invariant culture: milliseconds are required, and
			// "2020-01-01 10:00:00" without ".fff" is rejected.
			if (!DateTime.TryParseExact(actual, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out varTime)) {
				throw new TestScriptActionException(this, Context, string.Format("Variable {0} value {1} is not correct date-time format of yyyy-MM-dd HH:mm:ss.fff", Key, actual));
			}
			DateTime testTime;
			if (!DateTime.TryParseExact(tested, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out testTime)) {
				throw new TestScriptActionException(this, Context, string.Format("Current result text value {0} is not correct date-time format of yyyy-MM-dd HH:mm:ss.fff", tested));
			}
			// A positive difference means the result entry came after the variable time.
			TimeSpan diff = testTime - varTime;
			double secs = Math.Abs(diff.TotalSeconds);
			// Example: times 1.25 s apart with a margin of 2 pass. Both ends are inclusive.
			bool result = (secs <= Seconds);
			SetExpectedText(string.Format("{0} +/- {1} s", actual, Seconds));
			SetUnit("s");
			// The signed difference is recorded to three decimals, so it shows which time was
			// earlier.
			SetResult(result ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, Maths.Truncate(diff.TotalSeconds, 3, false).ToString());
			SetDevice(Device);
		}
	}
}
