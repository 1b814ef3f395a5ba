/*
 * Passes when the item's integer result lies between the decimal min and max attributes, both ends
 * included.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testDecimalRange")]
	public class TestDecimalRangeAction : TestScriptAction {
		[XmlAttribute("min")]
		public string varMinimum { get; set; }
		public long Minimum {
			get { return GetDec64(varMinimum); }
		}

		[XmlAttribute("max")]
		public string varMaximum { get; set; }
		public long Maximum {
			get { return GetDec64(varMaximum); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} to {1}", Minimum, Maximum));
			// With min 10 and max 20, results 10 and 20 pass while 21 fails; if min exceeds max,
			// no value can pass.
			if ((Context.Item.ActualDecimalValue >= Minimum) &&
				 (Context.Item.ActualDecimalValue <= Maximum))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
