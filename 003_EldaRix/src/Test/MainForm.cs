using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Management;
using Microsoft.Win32;
using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.EC3.Data;
using EldaRix.IO;
using EldaRix.Test;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlInclude(typeof(TestBitClearAction))]
    [XmlInclude(typeof(DebugWriteXC2000CodeFromHexFileAction))]
    [XmlInclude(typeof(DebugWriteXC2000CodeFromObjectFileAction))]
    [XmlInclude(typeof(SetIfUnallocatedSerialNumberFromServerAction))]
    [XmlInclude(typeof(GetECUSerialNumberAction))]
    [XmlInclude(typeof(SendAceLinkAsynchronousMessageAction))]
    [XmlInclude(typeof(GetAceLinkTotalIncomingMessageCountAction))]
    [XmlInclude(typeof(SetUseCommsSecurityCodeAction))]
    [XmlRoot("testScriptAction")]
    [XmlInclude(typeof(AbortOnFailureAction))]
    [XmlInclude(typeof(WaitAction))]
    [XmlInclude(typeof(SelectTestAction))]
    [XmlInclude(typeof(TestBaseAction))]
    [XmlInclude(typeof(TestValueAction))]
    [XmlInclude(typeof(TestDecimalValueAction))]
    [XmlInclude(typeof(TestRangeAction))]
    [XmlInclude(typeof(TestDecimalRangeAction))]
    [XmlInclude(typeof(TestMarginAction))]
    [XmlInclude(typeof(TestDecimalMarginAction))]
    [XmlInclude(typeof(TestTextValueAction))]
    [XmlInclude(typeof(TestMarginFromPreviousAction))]
    [XmlInclude(typeof(TestBitSetAction))]
    [XmlInclude(typeof(TestECUHardwareIdAction))]
    [XmlInclude(typeof(TestECUHardwareIdEitherAction))]
    [XmlInclude(typeof(SendCommandAction))]
    [XmlInclude(typeof(ReadChannelAction))]
    [XmlInclude(typeof(RetrieveLastIdentifierAction))]
    [XmlInclude(typeof(WaitForChannelInRangeAction))]
    [XmlInclude(typeof(SendTableAction))]
    [XmlInclude(typeof(SendDataFileAction))]
    [XmlInclude(typeof(SendCodeAction))]
    [XmlInclude(typeof(SendBoxFileAction))]
    [XmlInclude(typeof(SendTableValuesAction))]
    [XmlInclude(typeof(SendValueAction))]
    [XmlInclude(typeof(UnlockProtectedMemoryAction))]
    [XmlInclude(typeof(LockProtectedMemoryAction))]
    [XmlInclude(typeof(AttachECUDataLoggerAction))]
    [XmlInclude(typeof(DetachECUDataLoggerAction))]
    [XmlInclude(typeof(StartECUDataLoggerAction))]
    [XmlInclude(typeof(StopECUDataLoggerAction))]
    [XmlInclude(typeof(StartErasingECUDataLoggerAction))]
    [XmlInclude(typeof(CompleteErasingECUDataLoggerAction))]
    [XmlInclude(typeof(LoadECULoggerSessionHeadersAction))]
    [XmlInclude(typeof(LoadECULoggedDataFastCANAction))]
    [XmlInclude(typeof(SetAceLinkLowRateMessageAction))]
    [XmlInclude(typeof(SetAceLinkHighRateMessageAction))]
    [XmlInclude(typeof(SetAceLinkAsynchronousMessageAction))]
    [XmlInclude(typeof(GetAceLinkIncomingMessageValueAction))]
    [XmlInclude(typeof(StartAceLinkSimulatorAction))]
    [XmlInclude(typeof(StopAceLinkSimulatorAction))]
    [XmlInclude(typeof(GetAceLinkGoodIncomingMessageCountAction))]
    [XmlInclude(typeof(GetAceLinkBadIncomingMessageCountAction))]
    [XmlInclude(typeof(AskUserForNumberOfTargetsAction))]
    [XmlInclude(typeof(AskUserForAllTargetSerialNumbersAction))]
    [XmlInclude(typeof(ConnectToControlECUAction))]
    [XmlInclude(typeof(ConnectToTargetECUAction))]
    [XmlInclude(typeof(GetECUBillOfMaterialsAction))]
    [XmlInclude(typeof(GetECUIdentifierAction))]
    [XmlInclude(typeof(SetECUBillOfMaterialsAction))]
    [XmlInclude(typeof(SetECUSerialNumberAction))]
    [XmlInclude(typeof(SetIfUnallocatedSerialNumberFromPreAllocListAction))]
    [XmlInclude(typeof(SetRealtimeClockCurrentUTCAction))]
    [XmlInclude(typeof(SetRealtimeClockAction))]
    [XmlInclude(typeof(ConnectPSUAction))]
    [XmlInclude(typeof(SetPSUOnOffAction))]
    [XmlInclude(typeof(SetPSUVoltageAction))]
    [XmlInclude(typeof(SetPSUCurrentLimitAction))]
    [XmlInclude(typeof(DoSTM32LinkBootProcedureAction))]
    [XmlInclude(typeof(BootXC2000CANTargetAction))]
    [XmlInclude(typeof(BootSerialTargetAction))]
    [XmlInclude(typeof(ShowUserMessageAction))]
    [XmlInclude(typeof(IfMinTargetCountAction))]
    [XmlInclude(typeof(ConnectToDebugTargetAction))]
    [XmlInclude(typeof(DebugLoadTargetObjectFileAction))]
    [XmlInclude(typeof(DebugResetTargetAction))]
    [XmlInclude(typeof(DebugRunTargetAction))]
    [XmlInclude(typeof(DebugStopTargetAction))]
    [XmlInclude(typeof(DebugEraseXC2000SectorAction))]
    [XmlInclude(typeof(DebugEraseXC2000PageAction))]
    [XmlInclude(typeof(DebugReadDataToFileAction))]
    [XmlInclude(typeof(DebugReadByteAction))]
    [XmlInclude(typeof(DebugRead16BitDataAction))]
    [XmlInclude(typeof(DebugRead32BitDataAction))]
    [XmlInclude(typeof(DebugReadASCIIAction))]
    [XmlInclude(typeof(DebugSetCodeBreakpointAction))]
    [XmlInclude(typeof(DebugRemoveCodeBreakpointAction))]
    [XmlInclude(typeof(DebugRemoveAllCodeBreakpointsAction))]
    [XmlInclude(typeof(DebugWaitForBreakpointAction))]
    [XmlInclude(typeof(TestHexValueAction))]
    [XmlInclude(typeof(TestHexRangeAction))]
    [XmlInclude(typeof(TestHexMarginAction))]
    [XmlInclude(typeof(DebugRVSUpdateCoverageReportAction))]
    [XmlInclude(typeof(DoExternalProcessAction))]
    public class TestScriptAction
    {
        [XmlIgnore()]
        public TestScript Script { get; set; }

        [XmlAttribute("dev")]
        public string Device { get; set; }

        [XmlAttribute("channel")]
        public string Channel { get; set; }

        [XmlAttribute("form")]
        public TestResultFormat Format { get; set; }

        [XmlIgnore()]
        public string TestItemKey { get; set; }

        // Actions that return true queue an undo step through ManageCleanup after they run.
        [XmlIgnore()]
        public virtual bool ShouldCleanup { get { return false; } }

        public void PostRead(TestScript script)
        {
            Script = script;
        }

        // Every concrete action must override this; the base version always throws.
        public virtual void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            throw new Exception("Action not implemented.");
        }

        // Turns any lookup failure into a TestScriptActionException that names the key, so a
        // script error is tied to this action and test item.
        protected T gettesthardware<T>(string key, TestProcedure procedure, TestItem testitem)
            where T : TestEquipment
        {
            try
            {
                return procedure.GetTestEquipment<T>(key);
            }
            catch
            {
                throw new TestScriptActionException(this, testitem, string.Format("The test equipment device with key {0} could not be resolved.", key));
            }
        }

        // Looks up equipment by the Device attribute in upper case, so the device key in the
        // script is not case sensitive.
        protected T getdevicekeyedtesthardware<T>(TestProcedure procedure, TestItem testitem)
            where T : TestEquipment
        {
            try
            {
                return procedure.GetTestEquipment<T>(Device.ToUpper());
            }
            catch
            {
                throw new TestScriptActionException(this, testitem, string.Format("The test equipment device with key {0} could not be resolved.", Device));
            }
        }

        protected TestECUSystem getdevicekeyasECU(TestProcedure procedure, TestItem testitem)
        {
            return getdevicekeyedtesthardware<TestECUSystem>(procedure, testitem);
        }

        // Commands defined in the script take priority over commands of the same key in the ECU
        // template. Keys are upper-cased before both lookups.
        protected Ec3CommandFunction getscriptcommand(TestECUSystem ecu, string key, TestItem testitem)
        {
            try
            {
                key = key.ToUpper();

                // Script commands are checked first, so a script can override a template command
                // of the same name.
                if (Script.Commands.ContainsKey(key) == true)
                {
                    return Script.Commands[key];
                }
                else
                {
                    return ecu.Template.CommandInterface.Functions[key];
                }
            }
            catch
            {
                throw new TestScriptActionException(this, testitem, string.Format("The script command with key {0} could not be found.", key));
            }
        }

        // Each call wraps the template item in a new Channel, so snapshots taken on one Channel
        // are not shared with another.
        protected Channel getecuchannel(TestECUSystem ecu, string key, TestItem testitem)
        {
            try
            {
                return new Channel(ecu.Template.UserInterface.UserItems[key.ToUpper()]);
            }
            catch
            {
                throw new TestScriptActionException(this, testitem, string.Format("The ECU channel with key {0} could not be resolved.", key));
            }
        }

        protected ECUTable getecutable(TestECUSystem ecu, string key, TestItem testitem)
        {
            try
            {
                return new ECUTable(ecu.Template.UserInterface.UserItems[key.ToUpper()]);
            }
            catch
            {
                throw new TestScriptActionException(this, testitem, string.Format("The ECU table with key {0} could not be resolved.", key));
            }
        }

        // Parses base-16 text into a 32-bit unsigned value, for example "1F" gives 31. Bad input
        // aborts the whole test rather than failing one step.
        protected uint readhex(string input)
        {
            try
            {
                return Convert.ToUInt32(input, 16);
            }
            catch
            {
                throw new TestAbortException(string.Format("{0} was expected to be hexadecimal.", input));
            }
        }

        // Drops any queued undo step this action matches, then queues this action's own undo at
        // the front, so the cleanup script runs undo steps newest first. Does nothing while the
        // cleanup script itself is running, so undo steps never queue further undo steps.
        public virtual void ManageCleanup(TestProcedure procedure, TestItem item)
        {
            if (Script.IsCleanupScript == true) return;

            LinkedListNode<TestScriptAction> next;

            // Capture Next before the body runs, because removing the current node detaches it and
            // its Next would then be null, ending the walk early.
            for (var node = procedure.CleanupScript.Actions.First;
                 node != null;
                 node = next)
            {
                next = node.Next;

                // Every matching entry is removed, not just the first, so repeating the same
                // command leaves at most one undo step for it.
                if (this.MatchesForCleanup(node.Value) == true)
                {
                    procedure.CleanupScript.Actions.Remove(node);
                }
            }

            // The undo step is queued only after the old matches are removed; otherwise the step
            // just added could be removed again in a later call.
            if (ShouldCleanup == true)
            {
                var newcleanup = this.GetCleanupAction(procedure, item);

                // A null cleanup action means this step has nothing to undo.
                if (newcleanup == null) return;

                // Queuing at the front makes cleanup undo steps in the reverse of the order they
                // were done.
                procedure.CleanupScript.AddActionFirst(newcleanup);
            }
        }

        public virtual TestScriptAction GetCleanupAction(TestProcedure p, TestItem i)
        {
            return null;
        }

        // Decides whether a queued cleanup action belongs to this one and should be replaced when
        // this action runs again.
        public virtual bool MatchesForCleanup(TestScriptAction other)
        {
            return false;
        }
    }

    // Abort on Failure (test)
    [XmlType("abortOnFailure")]
    public class AbortOnFailureAction : TestScriptAction
    {
        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Only an explicit Fail status stops the script; any other status lets it carry on.
            if (item.Status == TestFunctionStatus.Fail)
            {
                throw new EldaRix.Test.TestScriptActionException(this, item, Message);
            }
        }
    }

    // wait
    [XmlType("wait")]
    public class WaitAction : TestScriptAction
    {
        [XmlAttribute("ms")]
        public int Time { get; set; }

        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The display refresh period grows with the wait length: under 5000 ms it is 250 ms,
            // from 5000 ms it is 500 ms, and from 10000 ms it is 1000 ms.
            int refreshperiod = 250;

            if (this.Time >= 5000)
            {
                refreshperiod = 500;

                if (this.Time >= 10000)
                {
                    refreshperiod = 1000;
                }
            }            

            procedure.WaitForTime(this.Message, this.Time, refreshperiod);
        }
    }

    // select test
    [XmlType("selectTest")]
    public class SelectTestAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            procedure.SelectTest(this.Key);
        }
    }

    // Test base
    public abstract class TestBaseAction : TestScriptAction
    {
        [XmlIgnore()]
        public string UnitSymbol;
    }

    // test value (test)
    [XmlType("testValue")]
    public class TestValueAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public double Value { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Exact floating point equality, so a scaled reading must match Value to the last bit
            // to pass.
            if (item.ActualValue == Value)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // Decimal test value (test)
    [XmlType("testDecimalValue")]
    public class TestDecimalValueAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public Int64 Value { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (item.ActualDecimalValue == Value)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }   

    // test Hex value (test)
    [XmlType("testHexValue")]
    public class TestHexValueAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (item.ActualDecimalValue == (Int64)readhex(Value))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test range
    [XmlType("testRange")]
    public class TestRangeAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public double Minimum { get; set; }

        [XmlAttribute("max")]
        public double Maximum { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Both ends are inclusive: with min 4.5 and max 5.5, a reading of 5.5 passes.
            if ((item.ActualValue >= this.Minimum) && (item.ActualValue <= this.Maximum))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test Decimal range
    [XmlType("testDecimalRange")]
    public class TestDecimalRangeAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public Int64 Minimum { get; set; }

        [XmlAttribute("max")]
        public Int64 Maximum { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if ((item.ActualDecimalValue >= Minimum) && (item.ActualDecimalValue <= Maximum))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test Hex range (test)
    [XmlType("testHexRange")]
    public class TestHexRangeAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public string Minimum { get; set; }

        [XmlAttribute("max")]
        public string Maximum { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The limits are hex text, inclusive at both ends; for example min "10" and max "1F"
            // accept 16 to 31.
            if ((item.ActualDecimalValue >= (Int64)readhex(Minimum)) && (item.ActualDecimalValue <= (Int64)readhex(Maximum)))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test margin
    [XmlType("testMargin")]
    public class TestMarginAction : TestScriptAction
    {
        [XmlAttribute("ideal")]
        public double Ideal { get; set; }

        [XmlAttribute("margin")]
        public double Tolerance { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Passes when the reading is within the tolerance of the ideal, limits included. For
            // example ideal 5.0 and margin 0.2 accept 4.8 to 5.2.
            var delta = Math.Abs(item.ActualValue - Ideal);
            // The sign of the tolerance is ignored, so a margin of -0.2 acts like 0.2.
            var margin = Math.Abs(Tolerance);

            if (delta <= margin)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test Decimal margin
    [XmlType("testDecimalMargin")]
    public class TestDecimalMarginAction : TestScriptAction
    {
        [XmlAttribute("ideal")]
        public Int64 Ideal { get; set; }

        [XmlAttribute("margin")]
        public Int64 Tolerance { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var delta = Math.Abs(item.ActualDecimalValue - Ideal);
            var margin = Math.Abs(Tolerance);

            if (delta <= margin)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test Hex margin
    [XmlType("testHexMargin")]
    public class TestHexMarginAction : TestScriptAction
    {
        [XmlAttribute("ideal")]
        public string Ideal { get; set; }

        [XmlAttribute("margin")]
        public string Tolerance { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Ideal and tolerance are hex text; for example ideal "100" and margin "10" accept 240
            // to 272.
            var delta = (Int64) Math.Abs(item.ActualDecimalValue - (Int64)readhex(Ideal));
            var margin = (Int64) Math.Abs((Int64)readhex(Tolerance));

            if (delta <= margin)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test text value (test)
    [XmlType("testTextValue")]
    public class TestTextValueAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // A null reading always fails, even when Value is also null.
            if ((item.ActualResultText == this.Value) && (item.ActualResultText != null))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("testECUHardwareId")]
    public class TestECUHardwareIdAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Text that cannot be made into a device ID gives null, and the step fails rather than
            // throwing.
            var test = DeviceClassIdentifier.TryMakeDeviceId(item.ActualResultText);

            if ((test != null) && (test.IsSameHardware(this.Value) == true))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("testECUHardwareIdEither")]
    public class TestECUHardwareIdEitherAction : TestScriptAction
    {
        [XmlAttribute("value1")]
        public string Value1 { get; set; }

        [XmlAttribute("value2")]
        public string Value2 { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var test = DeviceClassIdentifier.TryMakeDeviceId(item.ActualResultText);

            // Passes if the hardware matches either of the two IDs.
            if ((test != null) &&
                ((test.IsSameHardware(this.Value1) == true) || 
                 (test.IsSameHardware(this.Value2) == true)))
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }


    // test margin from previous test
    [XmlType("testMarginFromPrevious")]
    public class TestMarginFromPreviousAction : TestScriptAction
    {
        [XmlAttribute("previoustest")]
        public string PreviousTestKey { get; set; }

        [XmlAttribute("margin")]
        public double Tolerance { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The earlier test must exist and have a Pass or Fail result; otherwise the step
            // throws instead of failing.
            var prevtest = procedure.GetTest(this.PreviousTestKey);

            if (prevtest == null)
            {
                throw new TestScriptActionException(this, item, String.Format("Test item {0} for comparison not found.", this.PreviousTestKey));
            }

            // A previous Fail still counts as a result, so comparison against a failed reading is
            // allowed.
            if (((prevtest.Status != TestFunctionStatus.Pass) &&
                (prevtest.Status != TestFunctionStatus.Fail)))
            {
                throw new TestScriptActionException(this, item, String.Format("Test item {0} for comparison has no result.", this.PreviousTestKey));
            }

            // Compares the two readings directly; for example a previous 12.0 with margin 0.5
            // accepts 11.5 to 12.5.
            var delta = Math.Abs(item.ActualValue - prevtest.ActualValue);
            var margin = Math.Abs(this.Tolerance);

            if (delta <= margin)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test bit set
    [XmlType("testBitSet")]
    public class TestBitSetAction : TestBaseAction
    {
        [XmlAttribute("bit")]
        public int BitNumber;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // A bit number outside 0 to 31 fails the step without touching the item's text or
            // value.
            if (this.BitNumber < 0 || this.BitNumber >= 32)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
                return;
            }

            // For example bit 3 gives a mask of 8, so a reading of 12 has it set and 4 does not.
            Int64 bitvalue = 1 << this.BitNumber;

            // Records whether this result came from the initialization pass, so it can be told
            // apart from a normal run.
            item.OnInitialization = (context == TestScriptActionContext.Init);

            if ((item.ActualDecimalValue & bitvalue) == bitvalue)
            {
                // The result text is replaced by the bit state, so the reading text from an
                // earlier step is lost.
                item.ActualResultText = String.Format("Bit {0} Set", ((object)BitNumber).ToString());

                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ActualResultText = String.Format("Bit {0} Clear", ((object)BitNumber).ToString());

                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // test bit clear
    [XmlType("testBitClear")]
    public class TestBitClearAction : TestBaseAction
    {
        [XmlAttribute("bit")]
        public int BitNumber;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            if (this.BitNumber < 0 || this.BitNumber >= 32)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
                return;
            }

            Int64 bitvalue = 1 << this.BitNumber;

            item.OnInitialization = (context == TestScriptActionContext.Init);

            // The step passes when the masked bit is zero; for example bit 2 on a reading of 9
            // passes.
            if ((item.ActualDecimalValue & bitvalue) == 0L)
            {
                item.ActualResultText = String.Format("Bit {0} Clear", ((object)BitNumber).ToString());

                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ActualResultText = String.Format("Bit {0} Set", ((object)BitNumber).ToString());

                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    // Send Command
    [XmlType("sendCommand")]
    public class SendCommandAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var ecu = getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                // Fail if we don't have an ECU.
                throw new TestAbortException("Device " + this.Device + " not found."); 
            }

            var cmd = getscriptcommand(ecu, this.Key, item);
            if (cmd == null)
            {
                throw new TestAbortException("Command " + this.Key + " not found.");
            }

            if (ecu.System != null)
            {
                // Any result other than NoError aborts this step with the result name as its
                // message.
                var ret = ecu.System.SendCommandDirect(cmd.CommandCode, 0, cmd.CommandString, 0, 0);

                if (ret != SystemResult.NoError)
                {
                    throw new TestScriptActionException(this, item, ((object)ret).ToString());
                }

                // Cleanup is managed only after the ECU accepts the command, so a failed send
                // queues no undo step.
                ManageCleanup(procedure, item);
            }
            else
            {
                throw new TestScriptActionException(this, item, "No communication object available.");
            }
        }

        [XmlIgnore()]
        public override bool ShouldCleanup { get { return true; } }

        public override TestScriptAction GetCleanupAction(TestProcedure procedure, TestItem item)
        {
            var ecu = getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                // Fail if we don't have an ECU.
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            var cmd = getscriptcommand(ecu, this.Key, item);
            if (cmd == null)
            {
                throw new TestAbortException("Command " + (object)cmd + " not found.");
            }

            // Both null and empty ResetCommand mean the command has no undo step.
            if ((cmd.ResetCommand != null) &&
                (cmd.ResetCommand != ""))
            {
                // Checks that the reset command can be found before queuing it, so a bad name
                // fails here rather than during cleanup.
                var resetcmd = getscriptcommand(ecu, cmd.ResetCommand, item);

                if (resetcmd == null)
                {
                    throw new TestAbortException("Reverse Commmand " + cmd.ResetCommand + " not found.");
                }

                // The memberwise copy keeps Device, Channel, Format and Script, and changes only
                // Key to the reset command.
                var action = this.MemberwiseClone() as SendCommandAction;
                action.Key = cmd.ResetCommand;
                return action;
            }

            return null;
        }

        /// <summary>
        /// Compares Key ignoring case, as command keys are looked up in upper case; Device is
        /// compared with case.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            if ((other is SendCommandAction) == false) return false;

            var cmd = other as SendCommandAction;

            // A queued undo step matches when its Key equals this command's Key. Running a reset
            // command therefore removes the undo step that would have sent that same reset again.
            if ((String.Compare(cmd.Key, this.Key, true) == 0) &&
                (cmd.Device == this.Device))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    // Read Channel
    [XmlType("readChannel")]
    public class ReadChannelAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Clears the previous reading first, so a read that throws part way leaves no stale
            // value from an earlier step.
            item.OnInitialization = (context == TestScriptActionContext.Init);

            item.ActualValue = 0d;
            item.ActualResultText = null;

            var ecu = getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                // Fail if we don't have an ECU.
                throw new TestAbortException("Device " + this.Device + " not found."); 
            }

            var channel = getecuchannel(ecu, this.Key, item);
            if (channel == null)
            {
                throw new TestAbortException("Channel " + this.Key + "not found.");
            }

            // Three is passed to the snapshot call; if the snapshot fails, the step throws rather
            // than recording a value.
            if (!channel.TakeSnapshot(ecu.System, 3))
            {
                throw new TestScriptActionException(this, item, "Realtime data couldn't be read from the ECU.");
            }

            item.ActualValue = channel.DefiningUnitScaledValue;

            // Format only chooses the text shown. The numeric value stored is the same whatever
            // the format.
            switch (this.Format)
            {
                case TestResultFormat.Hexadecimal:
                    item.ActualResultText = string.Format("{0:X}h", item.ActualDecimalValue);
                    break;

                case TestResultFormat.Decimal:
                    item.ActualResultText = item.ActualDecimalValue.ToString();
                    break;

                default:
                    item.ActualResultText = channel.TextWithUnitSymbol;
                    break;
            }

            // The decimal value is stored after the text is built, so the Hexadecimal and Decimal
            // cases read ActualDecimalValue as it stood before this line.
            item.ActualDecimalValue = channel.DecimalValue;

            item.LastMeasuredUnitSymbol = channel.DefiningUnitSymbol;
        }
    }

    // Retrieve last identifier
    [XmlType("retrieveLastIdentifier")]
    public class RetrieveLastIdentifierAction : TestMarginAction
    {
        /// <summary>
        /// Stores the device's current identifier as result text and sets no pass or fail status
        /// itself.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<TestEquipment>(procedure, item);

            item.OnInitialization = (context == TestScriptActionContext.Init);

            item.ActualResultText = device.CurrentIdentifier; 
        }
    }
}
