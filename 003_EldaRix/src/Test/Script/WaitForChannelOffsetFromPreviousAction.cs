using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that waits until a channel is inside a specified value range (and optionally
    /// sends a control command to assist in this act)
    /// </summary>
    [XmlType("waitForChannelOffsetFromPrevious")]
    public class WaitForChannelOffsetFromPreviousAction : WaitForChannelBaseAction
    {
        #region XML Sourced Properties

        [XmlAttribute("previoustest")]
        public string varPreviousTestKey { get; set; }
        /// <summary>
        /// The test whose previous measured value will be used as a reference.
        /// </summary>
        public string PreviousTestKey { get { return this.GetString(this.varPreviousTestKey); } }

        [XmlAttribute("offset")]
        public string varOffset { get; set; }
        /// <summary>
        /// The offset used to trigger the wait.
        /// </summary>
        public double Offset
        {
            get
            {
                return this.GetDouble(this.varOffset);
            }
        }

        #endregion

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The reference is the previous test's measured value, so that test must already have
            // run in this procedure.
            TestItem t = Context.Procedure.GetTest(this.PreviousTestKey);

            if (t == null)
                throw new TestScriptActionException(this, Context, String.Format("Test item {0} for comparison not found.", this.PreviousTestKey));

            // Only Pass or Fail guarantee an ActualValue; other statuses are rejected.
            if ((t.Status != TestFunctionStatus.Pass) && (t.Status != TestFunctionStatus.Fail))
                throw new TestScriptActionException(this, Context, String.Format("Test item {0} for comparison has no result.", this.PreviousTestKey));

            // A zero or positive offset waits for a rise to at least reference plus offset, with
            // no upper limit. A negative offset waits for a fall to at most reference plus offset.
            // An offset of 0 passes as soon as the value is at or above the reference.
            if (this.Offset >= 0)
                this.execute(context, t.ActualValue + this.Offset, null, true);
            else
                this.execute(context, null, t.ActualValue + this.Offset, false);
        }

        #endregion
    }
}
