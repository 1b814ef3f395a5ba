/*
 * Checks a list of script variables against one range and passes when at least the pass count of
 * them fall inside it. PostRead makes this action the parent of each VariableRef so its Key can
 * resolve. Execute counts the in-range values and reports the value nearest the range midpoint as
 * the result.
 */
using System;
using System.Xml.Serialization;

using EldaRix.Collections;

namespace EldaRix.Test.Script {
	[XmlType("testRangeMulti")]
	public class TestRangeMultiAction : TestScriptAction {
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

		[XmlAttribute("pass")]
		public string varMinimumPassNumber { get; set; }
		/// <summary>
		/// Gets the minimum pass number.
		/// </summary>
		/// <value>The minimum pass number.</value>
		public int MinimumPassNumber {
			get { return GetDec32(varMinimumPassNumber); }
		}

		[XmlArray("vars")]
		[XmlArrayItem("var")]
		public SerializableLinkedList<VariableRef> Variables { get; set; }

		/// <summary>
		/// The pass count defaults to "1", so a single in-range variable is enough unless the
		/// attribute is set.
		/// </summary>
		public TestRangeMultiAction()
			: base() {
				Variables = new SerializableLinkedList<VariableRef>();
				varMinimumPassNumber = "1";
		}

		public override void PostRead(TestScript script) {
			base.PostRead(script);
			foreach(VariableRef var in Variables) {
				var.Parent = this;
			}
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			SetExpectedText(string.Format("{0} to {1}", Minimum, Maximum));
			int calculatedPassNumber = 0;
			int numVars = 0;
			double resultAvg = 0.0;
			double validAvg = (Maximum + Minimum) / 2.0;
			double minDelta = Double.MaxValue;
			foreach(VariableRef var in Variables) {
				string value = Context.GetValue(var.Key);
				double varAct;
				// Missing or non-numeric variables are skipped and count toward neither the pass
				// count nor numVars.
				if ((value != null) && Double.TryParse(value, out varAct)) {
					if ((varAct >= Minimum) && (varAct <= Maximum))
						calculatedPassNumber++;
					double delta = Math.Abs(varAct - validAvg);
					// Strict less-than keeps the first of two equally close values. Example: min
					// 10 and max 20 give midpoint 15; the values 12, 17 and 25 give two passes and
					// a result of 17.
					if (delta < minDelta) {
						minDelta = delta;
						resultAvg = varAct;
					}
					numVars++;
				}
			}
			if (numVars == 0)
				throw new TestScriptActionException(this, Context, "Must have at least one variable containing a valid value for comparison.");
			SetResult(resultAvg);
			if (calculatedPassNumber >= MinimumPassNumber)
				SetResult(TestFunctionStatus.Pass);
			else
				SetResult(TestFunctionStatus.Fail);
			SetDevice(Device);
		}
	}
}
