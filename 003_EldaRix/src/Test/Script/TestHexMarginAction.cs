/*
 * Works like the decimal margin test, but the ideal and margin attributes are parsed as
 * hexadecimal and the expected range is shown in hex.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testHexMargin")]
	public class TestHexMarginAction : TestScriptAction {
		[XmlAttribute("ideal")]
		public string varIdeal { get; set; }
		public long Ideal {
			get { return GetHex64(varIdeal); }
		}

		[XmlAttribute("margin")]
		public string varTolerance { get; set; }
		public long Tolerance {
			get { return GetHex64(varTolerance); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// Ideal 0x100 with margin 0x10 shows "F0 to 110"; the pass check itself compares the
			// numeric values.
			SetExpectedText(string.Format("{0:X} to {1:X}", Ideal - Tolerance, Ideal + Tolerance));
			long delta = Math.Abs(Context.Item.ActualDecimalValue - Ideal);
			long tolp = Math.Abs(Tolerance);
			if (delta <= tolp)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
