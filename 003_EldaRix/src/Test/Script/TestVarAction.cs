using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Does a test of a variable's value to see if the variable has a
	/// specific string value.
	/// </summary>
	[XmlType("testVar")]
	public class TestVarAction : TestScriptAction {
		[XmlAttribute("key")]
		public string varKey { get; set; }

		/// <summary>
		/// Gets the key to the variable.
		/// </summary>
		/// <value>The key to the varirable.</value>
		public string Key {
			get { return GetString(varKey); }
		}

		[XmlAttribute("value")]
		public string varValue { get; set; }

		/// <summary>
		/// Gets the value of the variable to compare against.
		/// </summary>
		/// <value>The variable comparison value.</value>
		public string Value {
			get { return GetString(varValue); }
		}

		[XmlAttribute("input")]
		public string varInputFormat { get; set; }
		public TestResultFormat InputFormat {
			get { return GetEnum<TestResultFormat>(varInputFormat); }
		}

		/// <summary>
		/// Compare an input value against the expected value, the two
		/// having the same format stated in the <see cref="Format"/> and
		/// <see cref="InputFormat"/> properties..
		/// </summary>
		/// <returns><c>true</c>, if comparison was equal, <c>false</c> otherwise.</returns>
		/// <param name="input">Input.</param>
		private bool compareInteger(string input) {
			// An InputFormat not handled below leaves the value at 0.
			long ival = 0;
			switch (InputFormat) {
			case TestResultFormat.Hexadecimal:
				ival = GetHex64(input);
				break;
			case TestResultFormat.Decimal:
				ival = GetDec64(input);
				break;
			case TestResultFormat.Binary:
				ival = GetBin64(input);
				break;
			}
			// The input format decides how the variable is parsed. Format decides how the expected
			// value is parsed, so a hex input can be compared with a decimal expected value.
			switch (Format) {
			case TestResultFormat.Hexadecimal:
				if (ival == GetHex64(varValue))
					return true;
				return false;
			case TestResultFormat.Binary:
				if (ival == GetBin64(varValue))
					return true;
				return false;
			case TestResultFormat.Decimal:
			case TestResultFormat.Default:
				if (ival == GetDec64(varValue))
					return true;
				return false;
			case TestResultFormat.Scaled:
				// The long is widened to double, so a fractional expected value never matches.
				if (ival == GetDouble(varValue))
					return true;
				return false;
			case TestResultFormat.Boolean:
				// Boolean needs the input to be exactly 0 or 1; any other value is a script error,
				// not a test failure.
				if ((ival != 0) && (ival != 1))
					throw new TestScriptActionException(this, Context, string.Format("Input value {0} was not 0 or 1 for comparison.", input));
				bool bval = ival == 1;
				if (bval == GetBool(varValue))
					return true;
				return false;
			default:
				throw new TestScriptActionException(this, Context, string.Format("Illegal integer format combination {0} and {1}.", InputFormat.ToString(), Format.ToString()));
			}
		}
		/// <summary>
		/// Parses the variable as a double and compares it exactly with the expected value, which
		/// is parsed according to Format.
		/// </summary>
		private bool compareFloat(string input) {
			double ival = GetDouble(input);
			switch (Format) {
			case TestResultFormat.Hexadecimal:
				// Integer expected values are widened to double for the exact comparison.
				if (ival == GetHex64(varValue))
					return true;
				return false;
			case TestResultFormat.Binary:
				if (ival == GetBin64(varValue))
					return true;
				return false;
			case TestResultFormat.Decimal:
				if (ival == GetDec64(varValue))
					return true;
				return false;
			case TestResultFormat.Scaled:
			case TestResultFormat.Default:
				if (ival == GetDouble(varValue))
					return true;
				return false;
			default:
				throw new TestScriptActionException(this, Context, string.Format("Illegal floating-point format combination {0} and {1}.", InputFormat.ToString(), Format.ToString()));
			}
		}

		/// <summary>Executes the test.</summary>
		/// <param name="context">Context. Test context for the test step.</param>
		/// <exception cref="TestScriptActionException">May be
		/// thrown when the test cannot be executed due to a fundamental
		/// problem with setup, e.g. a bad variable key.</exception>
		public override void Execute(TestContext context) {
			base.Execute(context);
			// Without a key there is nothing to look up, so this is treated as a setup error.
			if (!StringUtility.HasContent(Key))
				throw new TestScriptActionException(this, Context, "Must supply a valid key for variable.");
			string actual = Context.GetValue(Key);
			SetExpectedText(Value);
			bool result = false;
			switch (InputFormat) {
			case TestResultFormat.Hexadecimal:
			case TestResultFormat.Decimal:
			case TestResultFormat.Binary:
				result = compareInteger(actual);
				break;
			case TestResultFormat.Scaled:
				result = compareFloat(actual);
				break;
			// Any other input format compares the raw strings exactly, so case and spacing count.
			default:
				if (actual == Value)
					result = true;
				break;
			}
			SetDevice(Device);
			// The raw variable text is recorded as the actual result, whatever format it was
			// parsed with.
			SetResult(result?TestFunctionStatus.Pass:TestFunctionStatus.Fail, actual);
		}

	}
}
