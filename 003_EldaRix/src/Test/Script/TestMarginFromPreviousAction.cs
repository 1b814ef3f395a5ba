using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	/// <summary>
	/// Test the value against the value of a previous test item within a margin, so that
	/// the test will pass if the value is within previous value +/- margin (inclusive).
	/// </summary>
	[XmlType("testMarginFromPrevious")]
	public class TestMarginFromPreviousAction : TestScriptAction {
		[XmlAttribute("previoustest")]
		public string varPreviousTestKey { get; set; }
		public string PreviousTestKey {
			get { return GetString(varPreviousTestKey); }
		}

		[XmlAttribute("margin")]
		public string varTolerance { get; set; }
		public double Tolerance {
			get { return GetDouble(varTolerance); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// The earlier item is looked up by key at run time; a missing key is a script error,
			// not a test failure.
			TestItem item = Context.Procedure.GetTest(PreviousTestKey);
			if (item == null)
				throw new TestScriptActionException(this, Context, string.Format("Test item {0} for comparison not found.", PreviousTestKey));
			// An earlier item that has neither passed nor failed has no usable actual value, so
			// the step aborts.
			if ((item.Status!=TestFunctionStatus.Pass)
			 && item.Status!=TestFunctionStatus.Fail)
				throw new TestScriptActionException(this, Context, string.Format("Test item {0} for comparison has no result.", PreviousTestKey));
			// Example: an earlier value of 2.5 with margin 0.1 shows "2.4 to 2.6". Both ends are
			// inclusive.
			SetExpectedText(string.Format("{0} to {1}", item.ActualValue - Tolerance, item.ActualValue + Tolerance));
			double delta = Math.Abs(Context.Item.ActualValue - item.ActualValue);
			double tolp = Math.Abs(Tolerance);
			if (delta <= tolp)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
