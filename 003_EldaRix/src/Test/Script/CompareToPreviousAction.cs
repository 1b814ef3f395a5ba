/*
 * Compares the current item's actual value with a limit taken from an earlier test item's actual
 * value plus an offset, using the comparison named in the condition attribute.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("compareToPrevious")]
	public class CompareToPreviousAction : TestScriptAction {
		[XmlAttribute("previoustest")]
		public string varPreviousTestKey { get; set; }
		public string PreviousTestKey {
			get { return GetString(varPreviousTestKey); }
		}

		[XmlAttribute("condition")]
		public string varCondition { get; set; }
		public TestScriptComparison Condition {
			get { return GetEnum<TestScriptComparison>(varCondition); }
		}

		[XmlAttribute("offset")]
		public string varOffset { get; set; }
		public double Offset {
			get { return GetDouble(varOffset); }
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			// The earlier item must exist and already carry a Pass or Fail status; a missing key
			// or any other status stops the script with an exception.
			TestItem item = Context.Procedure.GetTest(PreviousTestKey);
			if (item == null)
				throw new TestScriptActionException(this, Context, string.Format("Test item {0} for comparison not found.", PreviousTestKey));
			if ((item.Status!=TestFunctionStatus.Pass)
			 && item.Status!=TestFunctionStatus.Fail)
				throw new TestScriptActionException(this, Context, string.Format("Test item {0} for comparison has no result.", PreviousTestKey));
			// Example: a previous actual of 12.0 and an offset of -0.5 give lim 11.5; with GT and
			// a current actual of 11.8 the step passes and the expected text reads "> 11.5".
			double lim = item.ActualValue + Offset;
			double act = Context.Item.ActualValue;
			bool result = false;
			// A condition not listed here leaves result false and sets no expected text, so the
			// step records Fail.
			switch(Condition) {
			case TestScriptComparison.EQ:
				result = lim == act;
				SetExpectedText(string.Format("= {0}", lim));
				break;
			case TestScriptComparison.GT:
				result = act > lim;
				SetExpectedText(string.Format("> {0}", lim));
				break;
			case TestScriptComparison.GTEQ:
				result = act >= lim;
				SetExpectedText(string.Format(">= {0}", lim));
				break;
			case TestScriptComparison.LT:
				result = act < lim;
				SetExpectedText(string.Format("< {0}", lim));
				break;
			case TestScriptComparison.LTEQ:
				result = act <= lim;
				SetExpectedText(string.Format("<= {0}", lim));
				break;
			case TestScriptComparison.NEQ:
				result = lim != act;
				SetExpectedText(string.Format("!= {0}", lim));
				break;
			}
			SetResult(result ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
