/*
 * Passes only when the item's integer result exactly equals the value attribute read as a decimal,
 * and shows that value as the expected text.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testDecimalValue")]
	public class TestDecimalValueAction : TestScriptAction {
		[XmlAttribute("value")]
		public string varValue { get; set; }
		public long Value {
			get { return GetDec64(varValue); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(Value.ToString());
			if (Context.Item.ActualDecimalValue == Value)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
