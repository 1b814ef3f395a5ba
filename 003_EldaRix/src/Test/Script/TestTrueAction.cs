/*
 * Passes when the value attribute evaluates true, and records "True" or "False" as the result
 * text.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testTrue")]
	public class TestTrueAction : TestScriptAction {
		[XmlAttribute("value")]
		public string varValue { get; set; }
		public string Value {
			get { return GetString(varValue); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// The expected text is the expanded raw attribute with every leading '=' stripped,
			// since TrimStart removes all of them.
			SetExpectedText(Context.ExpandVariables(varValue).TrimStart(new char[] { '=' }));
			bool val = GetBool(Value);
			SetResult(val ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, val.ToString());
			SetDevice(Device);
		}
	}
}
