using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Test the value against an ideal within a margin, so that the test will pass
	/// if the value is within ideal +/- margin (inclusive).
	/// </summary>
	[XmlType("testMargin")]
	public class TestMarginAction : TestScriptAction {
		[XmlAttribute("ideal")]
		public string varIdeal { get; set; }
		public double Ideal {
			get { return GetDouble(varIdeal); }
		}

		[XmlAttribute("margin")]
		public string varTolerance { get; set; }
		public double Tolerance {
			get { return GetDouble(varTolerance); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// Example: ideal 5 and margin 0.2 show "4.8 to 5.2". A negative margin shows the
			// bounds swapped, but the test still uses its magnitude.
			SetExpectedText(string.Format("{0} to {1}", Ideal - Tolerance, Ideal + Tolerance));
			double delta = Math.Abs(Context.Item.ActualValue - Ideal);
			// Taking the magnitude lets a negative margin act like a positive one.
			double tolp = Math.Abs(Tolerance);
			if (delta <= tolp)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
