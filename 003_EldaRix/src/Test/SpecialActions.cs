/*
 * Script actions for a message-link simulator and for operator interaction. The simulator actions
 * look up a TestDalreTorSimulator by Device and either stop it, send one asynchronous message or
 * copy one of its receive counters into ActualValue. The operator actions call delegates held by
 * the procedure, which must be assigned first. The target count stored by
 * AskUserForNumberOfTargetsAction is then read by AskUserForAllTargetSerialNumbersAction and
 * ConnectToTargetECUAction.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace EldaRix.Test
{
    [XmlType("stopAceLinkSimulator")]
    public class StopAceLinkSimulatorAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Throws or returns null according to getdevicekeyedtesthardware, which handles the
            // lookup; Simulator is used directly after it.
            var device = this.getdevicekeyedtesthardware<Test.Equipment.TestDalreTorSimulator>(procedure, item);

            device.Simulator.Stop();
            // ManageCleanup runs after the simulator has stopped, and it is handed this action so
            // MatchesForCleanup can compare it with others.
            ManageCleanup(procedure, item);
        }

        /// <summary>
        /// Two stop actions match only when the other one is also a StopAceLinkSimulatorAction and
        /// names the same Device.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            if (!(other is StopAceLinkSimulatorAction))
                return false;
            if (other.Device == this.Device)
                return true;
            return false;
        }
    }

    [XmlType("sendAceLinkAsynchronousMessage")]
    public class SendAceLinkAsynchronousMessageAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<Test.Equipment.TestDalreTorSimulator>(procedure, item);

            // A false return from SendNonPeriodic is turned into a script error instead of a Fail
            // status.
            if (!device.Simulator.SendNonPeriodic())
                throw new TestScriptActionException(this, item, "Failed to obmenix ace-link send asynchronous message.");
        }
    }

    [XmlType("getAceLinkTotalIncomingMessageCount")]
    public class GetAceLinkTotalIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<Test.Equipment.TestDalreTorSimulator>(procedure, item);
            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualValue = device.Simulator.TotalMessagesRecieved;
        }
    }

    [XmlType("getAceLinkGoodIncomingMessageCount")]
    public class GetAceLinkGoodIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<Test.Equipment.TestDalreTorSimulator>(procedure, item);
            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualValue = device.Simulator.TotalGoodMessagesRecieved;
        }
    }

    [XmlType("getAceLinkBadIncomingMessageCount")]
    public class GetAceLinkBadIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<Test.Equipment.TestDalreTorSimulator>(procedure, item);
            item.OnInitialization = context == TestScriptActionContext.Init;
            // The bad count is the sum of the bad-header and bad-CRC counters.
            item.ActualValue = device.Simulator.TotalBadHeaderMessagesRecieved + device.Simulator.TotalBadCrcMessagesRecieved;
        }
    }

    [XmlType("askUserForNumberOfTargets")]
    public class AskUserForNumberOfTargetsAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public int Minimum;
        [XmlAttribute("max")]
        public int Maximum;
        [XmlAttribute("message")]
        public string Message;

        /// <summary>
        /// Stores how many units are tested at once, which later drives the per-unit prompts and
        /// the index check in ConnectToTargetECUAction.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (procedure.GetIntegerFromUser == null)
                throw new TestScriptActionException(this, item, "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");

            int targets = procedure.GetIntegerFromUser(this.Message, this.Minimum, this.Maximum);
            // A return below Minimum is taken as no answer; no upper check is made here, so the
            // delegate must keep the value within Maximum.
            if (targets < this.Minimum)
                throw new TestScriptActionException(this, item, "Asked user for number of units under test but no valid answer returned. Cannot continue with test.");

            procedure.NumberOfTargets = targets;
        }
    }

    [XmlType("askUserForAllTargetSerialNumbers")]
    public class AskUserForAllTargetSerialNumbersAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public int Minimum;
        [XmlAttribute("max")]
        public int Maximum;
        [XmlAttribute("message")]
        public string Message;

        /// <summary>
        /// Collects one unique manual ID per target into procedure.UnitManualIdNumbers.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (procedure.GetIntegerFromUser == null)
                throw new TestScriptActionException(this, item, "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");

            // The list is cleared first, so rerunning the action replaces the earlier IDs. With
            // NumberOfTargets at 0, no prompt appears and the list stays empty.
            procedure.UnitManualIdNumbers.Clear();
            for (int i = 0; i < procedure.NumberOfTargets; i++)
            {
                // For unit 2 of 3 the prompt reads "For Unit 2 of 3: " followed by the script
                // message.
                string userMessage = string.Format("For Unit {0} of {1}: {2}", i + 1, procedure.NumberOfTargets, this.Message);

                int idNumber = procedure.GetIntegerFromUser(userMessage, this.Minimum, this.Maximum);
                if (idNumber < this.Minimum)
                    throw new TestScriptActionException(this, item, "Asked user for serial/identification number of unit under test but no valid answer returned. Cannot continue with test.");

                // A repeated ID aborts the whole collection; IDs already accepted stay in the
                // list.
                if (procedure.UnitManualIdNumbers.Contains(idNumber))
                    throw new TestScriptActionException(this, item, "A duplicate serial/id number has been entered for a multi-unit test. The serial/id numbers must be unique.");

                procedure.UnitManualIdNumbers.Add(idNumber);
                // Waits 250 ms after each accepted ID before showing the next prompt.
                System.Threading.Thread.Sleep(250);
            }

        }
    }

    [XmlType("showUserMessage")]
    public class ShowUserMessageAction : TestScriptAction
    {
        [XmlAttribute("message")]
        public string Message;

        /// <summary>
        /// Shows the script's message through the procedure's message-box delegate and records
        /// nothing on the item.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (procedure.SimpleMessageBox == null)
                throw new TestScriptActionException(this, item, "Simple message box delegate not set. This is a bug in the PC software.");

            procedure.SimpleMessageBox(this.Message);
        }
    }
}
