/*
 * Passes when the item's floating-point actual value lies between the min and max attributes, both
 * ends included.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testRange")]
	public class TestRangeAction : TestScriptAction {
		[XmlAttribute("min")]
		public string varMinimum { get; set; }
		public double Minimum {
			get { return GetDouble(varMinimum); }
		}

		[XmlAttribute("max")]
		public string varMaximum { get; set; }
		public double Maximum {
			get { return GetDouble(varMaximum); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} to {1}", Minimum, Maximum));
			// Both checks must hold, so min 1.5 and max 2.5 accept 1.5 and 2.5 but reject 2.51.
			if ((Context.Item.ActualValue >= Minimum) &&
				 (Context.Item.ActualValue <= Maximum))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}

	}
}
