/*
 * Passes when the chosen bit of the item's integer result is one, and records "Bit n Set" or "Bit
 * n Clear" as the result text.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testBitSet")]
	public class TestBitSetAction : TestScriptAction {
		[XmlAttribute("bit")]
		public string varBitNumber { get; set; }
		public int BitNumber {
			get { return GetDec32(varBitNumber); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			if ((BitNumber < 0) || (BitNumber >= 32))
				SetResult(TestFunctionStatus.Fail);
			SetExpectedText(string.Format("Bit {0} Set", BitNumber));
			long mask = 1L << BitNumber;
			// Bit 3 gives mask 8; a value of 12 gives 12 & 8 = 8, which equals the mask, so the
			// step passes.
			if ((Context.Item.ActualDecimalValue & mask) == mask)
				SetResult(TestFunctionStatus.Pass, string.Format("Bit {0} Set", BitNumber));
			else
				SetResult(TestFunctionStatus.Fail, string.Format("Bit {0} Clear", BitNumber));
			SetDevice(Device);
		}
	}
}
