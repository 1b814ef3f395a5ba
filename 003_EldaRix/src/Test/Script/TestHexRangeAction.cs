/*
 * Passes when the item's integer result lies between min and max, both parsed as hexadecimal and
 * both included.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testHexRange")]
	public class TestHexRangeAction : TestScriptAction {
		[XmlAttribute("min")]
		public string varMinimum { get; set; }
		public long Minimum {
			get { return GetHex64(varMinimum); }
		}

		[XmlAttribute("max")]
		public string varMaximum { get; set; }
		public long Maximum {
			get { return GetHex64(varMaximum); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// The bounds are shown in uppercase hex, so min 0x10 and max 0xFF read "10 to FF".
			SetExpectedText(string.Format("{0:X} to {1:X}", Minimum, Maximum));
			if ((Context.Item.ActualDecimalValue >= Minimum) &&
				 (Context.Item.ActualDecimalValue <= Maximum))
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
