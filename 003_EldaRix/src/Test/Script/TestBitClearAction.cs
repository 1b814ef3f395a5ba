/*
 * Passes when the chosen bit of the item's integer result is zero, and records "Bit n Clear" or
 * "Bit n Set" as the result text.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testBitClear")]
	public class TestBitClearAction : TestScriptAction {
		[XmlAttribute("bit")]
		public string varBitNumber { get; set; }
		public int BitNumber {
			get { return GetDec32(varBitNumber); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			if ((BitNumber < 0) || (BitNumber >= 32))
				SetResult(TestFunctionStatus.Fail);
			SetExpectedText(string.Format("Bit {0} Clear", BitNumber));
			// Bit 3 gives mask 8; a value of 4 gives 4 & 8 = 0, so the step passes.
			long mask = 1L << BitNumber;
			if ((Context.Item.ActualDecimalValue & mask) == 0)
				SetResult(TestFunctionStatus.Pass, string.Format("Bit {0} Clear", BitNumber));
			else
				SetResult(TestFunctionStatus.Fail, string.Format("Bit {0} Set", BitNumber));
			SetDevice(Device);
		}
	}
}
