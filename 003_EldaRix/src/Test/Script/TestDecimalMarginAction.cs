/*
 * Passes when the item's integer result lies within ideal plus or minus margin, bounds included,
 * with both attributes read as decimal 64-bit values.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("testDecimalMargin")]
	public class TestDecimalMarginAction : TestScriptAction {
		[XmlAttribute("ideal")]
		public string varIdeal { get; set; }
		public long Ideal {
			get { return GetDec64(varIdeal); }
		}

		[XmlAttribute("margin")]
		public string varTolerance { get; set; }
		public long Tolerance {
			get { return GetDec64(varTolerance); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} to {1}", Ideal - Tolerance, Ideal + Tolerance));
			long delta = Math.Abs(Context.Item.ActualDecimalValue - Ideal);
			// The margin's sign is dropped, so ideal 100 with a margin of 5 or -5 accepts 95 to
			// 105 either way.
			long tolp = Math.Abs(Tolerance);
			if (delta <= tolp)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
