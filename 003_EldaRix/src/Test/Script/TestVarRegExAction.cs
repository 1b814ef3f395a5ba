using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Does a test of a variable's value to see if the variable matches
	/// a regular expression.
	/// </summary>
	[XmlType("testVarRegEx")]
	public class TestVarRegExAction : TestScriptAction {
		[XmlAttribute("key")]
		public string varKey { get; set; }

		/// <summary>
		/// Gets the key to the variable.
		/// </summary>
		/// <value>The key to the varirable.</value>
		public string Key {
			get { return GetString(varKey); }
		}

		[XmlAttribute("regex")]
		public string varRegExp { get; set; }

		/// <summary>
		/// Gets the regular expression to use.
		/// </summary>
		/// <value>The reg exp.</value>
		public string RegExp {
			get { return GetString(varRegExp); }
		}

		/// <summary>Executes the test.</summary>
		/// <param name="context">Context. Test context for the test step.</param>
		/// <exception cref="TestScriptActionException">May be
		/// thrown when the test cannot be executed due to a fundamental
		/// problem with setup, e.g. a bad regular expression.</exception>
		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(RegExp);
			// Building the pattern is wrapped so that a bad expression is reported as a script
			// error.
			Regex rex = null;
			try {
				rex = new Regex(RegExp);
			} catch (Exception x) {
				throw new TestScriptActionException(this, Context, string.Format("Cannot create regular expression {0} with message {1}.", RegExp, x.Message));
			}
			string actual = Context.GetValue(Key);
			// The match is unanchored, so the pattern can match anywhere in the value unless it
			// uses ^ and $.
			bool result = rex.IsMatch(actual);
			SetResult(result?TestFunctionStatus.Pass:TestFunctionStatus.Fail, actual);
			SetDevice(Device);
		}

	}
}
