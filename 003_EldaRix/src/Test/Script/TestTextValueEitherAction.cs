/*
 * Passes when the item's result text exactly equals either of two text values; the expected text
 * reads "value1 or value2".
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testTextValueEither")]
	public class TestTextValueEitherAction : TestScriptAction {
		[XmlAttribute("value1")]
		public string varValue1 { get; set; }
		public string Value1 {
			get { return GetString(varValue1); }
		}

		[XmlAttribute("value2")]
		public string varValue2 { get; set; }
		public string Value2 {
			get { return GetString(varValue2); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} or {1}", Value1, Value2));
			// The null check keeps a missing result text from passing when either value is also
			// null.
			if (((Context.Item.ActualResultText == Value1) ||
				(Context.Item.ActualResultText == Value2)) &&
				(Context.Item.ActualResultText != null))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
