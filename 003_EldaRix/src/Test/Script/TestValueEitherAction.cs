/*
 * Passes when the item's floating-point actual value exactly equals either value1 or value2, with
 * no tolerance.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testValueEither")]
	public class TestValueEitherAction : TestScriptAction {
		[XmlAttribute("value1")]
		public string varValue1 { get; set; }
		public double Value1 {
			get { return GetDouble(varValue1); }
		}

		[XmlAttribute("value2")]
		public string varValue2 { get; set; }
		public double Value2 {
			get { return GetDouble(varValue2); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// Both numbers use the default ToString, so value1 3 and value2 4.5 read "3 or 4.5".
			SetExpectedText(string.Format("{0} or {1}", Value1.ToString(), Value2.ToString()));
			if ((Context.Item.ActualValue == Value1) || (Context.Item.ActualValue == Value2))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
