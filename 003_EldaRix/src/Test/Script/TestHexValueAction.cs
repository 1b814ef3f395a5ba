/*
 * Passes only when the item's integer result equals the value attribute read as hexadecimal; the
 * expected text shows that value in uppercase hex.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testHexValue")]
	public class TestHexValueAction : TestScriptAction {
		[XmlAttribute("value")]
		public string varValue { get; set; }
		public long Value {
			get { return GetHex64(varValue); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0:X}", Value));
			if (Context.Item.ActualDecimalValue == Value)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
