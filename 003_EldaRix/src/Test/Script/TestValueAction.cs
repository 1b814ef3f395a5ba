/*
 * Passes only when the item's floating-point actual value exactly equals the value attribute, with
 * no tolerance, so 2.0 and 2.0000001 differ.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testValue")]
	public class TestValueAction : TestScriptAction {
		[XmlAttribute("value")]
		public string varValue { get; set; }
		public double Value {
			get { return GetDouble(varValue); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(Value.ToString());
			if (Context.Item.ActualValue == Value)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
