/*
 * Passes when the item's result text exactly equals the value attribute, with case and whitespace
 * counting.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testTextValue")]
	public class TestTextValueAction : TestScriptAction {
		[XmlAttribute("value")]
		public string varValue { get; set; }
		public string Value {
			get { return GetString(varValue); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(Value);
			// The null check stops a missing result from matching a value that is also null.
			if ((Context.Item.ActualResultText == Value) &&
				 (Context.Item.ActualResultText != null))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
