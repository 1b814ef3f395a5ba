/*
 * Defines the XML-serializable test script actions, each selected by its XmlType element name.
 * Read actions fill a TestItem's ActualValue, ActualDecimalValue and ActualResultText from a
 * device. Check actions compare those stored fields with script values and report Pass or Fail
 * through procedure.SetCurrentTestStatus. A check only evaluates what an earlier action left on
 * the same item, for example what ReadChannelAction stored. SendCommandAction also joins the
 * cleanup mechanism by supplying a clone that sends the command's reset command.
 */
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

    // Test base
    public abstract class TestBaseAction : TestScriptAction
    {
        /// <summary>
        /// Marked XmlIgnore, so it is never read from or written to a script.
        /// </summary>
        [XmlIgnore()]
        public string UnitSymbol;
    }

    // test value (test)
    [XmlType("testValue")]
    public class TestValueAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public double Value { get; set; }

        /// <summary>
        /// Uses exact double equality. A reading of 4.9999 against a Value of 5 fails;
        /// TestMarginAction is the form that allows a tolerance.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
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

        /// <summary>
        /// Compares the integer reading, ActualDecimalValue, not the scaled double ActualValue that
        /// TestValueAction uses.
        /// </summary>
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
            // The script's string is passed through readhex and cast to Int64 before it is
            // compared with the integer reading. This happens on every execution.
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
            // Both bounds are inclusive. With min 1 and max 5, readings of 1 and 5 pass and 5.01
            // fails. If Minimum is greater than Maximum, no reading can pass.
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
            // Same inclusive test as TestRangeAction, but on the Int64 reading with Int64 bounds.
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
            // Both bounds are converted from strings through readhex at execution time. The test
            // is inclusive, as in the decimal range.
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
            // Ideal 12, margin 0.5 and a reading of 12.4 give delta 0.4, which is within the
            // margin, so the item passes. A reading of 12.6 gives 0.6 and fails.
            var delta = Math.Abs(item.ActualValue - Ideal);
            // Taking the absolute value means a negative margin such as -0.5 behaves exactly like
            // 0.5.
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
            // Math.Abs on an Int64 throws OverflowException when Tolerance is Int64.MinValue,
            // because that value has no positive counterpart.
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
            // Same margin rule as the decimal version, with ideal and margin both converted from
            // strings through readhex first.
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
            // A null reading always fails, even when the script's Value is also null, because both
            // conditions must hold.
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
            // If the reading cannot be turned into a device id (null result), the item fails
            // rather than throwing.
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

            // Passes when the parsed id has the same hardware as either of the two script values.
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

        /// <summary>
        /// Compares this item's ActualValue with the ActualValue of another item in the same
        /// procedure, looked up by key. Previous 3.0, margin 0.2 and current 3.15 give delta 0.15,
        /// so the item passes.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var prevtest = procedure.GetTest(this.PreviousTestKey);

            if (prevtest == null)
            {
                // A missing reference item is a script error reported against this action, not a
                // Fail.
                throw new TestScriptActionException(this, item, String.Format("Test item {0} for comparison not found.", this.PreviousTestKey));
            }

            // Only requires that the referenced item has been evaluated. Whether it passed or
            // failed does not matter; any other status means it has no reading to compare.
            if (((prevtest.Status != TestFunctionStatus.Pass) &&
                (prevtest.Status != TestFunctionStatus.Fail)))
            {
                throw new TestScriptActionException(this, item, String.Format("Test item {0} for comparison has no result.", this.PreviousTestKey));
            }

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
        /// <summary>
        /// A public field rather than a property, serialized as the "bit" attribute.
        /// </summary>
        [XmlAttribute("bit")]
        public int BitNumber;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Bits outside 0 to 31 fail immediately. They return before OnInitialization or
            // ActualResultText are touched, so the item keeps its earlier text.
            if (this.BitNumber < 0 || this.BitNumber >= 32)
            {
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
                return;
            }

            // Bit 4 gives a mask of 16. A reading of 28 (binary 11100) ANDed with 16 gives 16, so
            // the bit counts as set.
            Int64 bitvalue = 1L << this.BitNumber;

            // Records whether this evaluation ran in the Init context, alongside the result.
            item.OnInitialization = (context == TestScriptActionContext.Init);

            if ((item.ActualDecimalValue & bitvalue) == bitvalue)
            {
                // The result text states the bit's state in both branches, so the report shows it
                // whether the item passed or failed.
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

            Int64 bitvalue = 1L << this.BitNumber;

            item.OnInitialization = (context == TestScriptActionContext.Init);

            // The inverse of TestBitSetAction: it passes only when the masked bit is zero. A
            // reading of 28 with bit 0 (mask 1) gives 0, so it passes.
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
        /// <summary>
        /// Name of the script command, resolved on the target ECU through getscriptcommand.
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// A missing device or command aborts the whole test run with TestAbortException. A send
        /// failure is a TestScriptActionException tied to this action and item, and its message is
        /// the SystemResult name.
        /// </summary>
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
                // Sends the command's code and string, passing zero for the other three arguments.
                // Any result other than NoError is treated as failure.
                var ret = ecu.System.SendCommandDirect(cmd.CommandCode, 0, cmd.CommandString, 0, 0);

                if (ret != SystemResult.NoError)
                {
                    throw new TestScriptActionException(this, item, ((object)ret).ToString());
                }

                // Reached only after a successful send, since every failure path above throws
                // first.
                ManageCleanup(procedure, item);
            }
            else
            {
                // An ECU without a System object cannot send anything, so this is reported as an
                // action error.
                throw new TestScriptActionException(this, item, "No communication object available.");
            }
        }

        [XmlIgnore()]
        public override bool ShouldCleanup { get { return true; } }

        /// <summary>
        /// Returns null when the command has no ResetCommand (null or empty), which means no
        /// cleanup is needed. Otherwise it checks that the reset command exists on the ECU now, so
        /// a bad reference aborts here instead of at cleanup time.
        /// </summary>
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

            if ((cmd.ResetCommand != null) &&
                (cmd.ResetCommand != ""))
            {
                var resetcmd = getscriptcommand(ecu, cmd.ResetCommand, item);

                if (resetcmd == null)
                {
                    throw new TestAbortException("Reverse Commmand " + cmd.ResetCommand + " not found.");
                }

                // MemberwiseClone copies Device, Format and the other members, so the returned
                // action differs only in Key. A command whose ResetCommand is "X" yields a clone
                // that sends "X" to the same device.
                var action = this.MemberwiseClone() as SendCommandAction;
                action.Key = cmd.ResetCommand;
                return action;
            }

            return null;
        }

        /// <summary>
        /// Two send actions match when their keys are equal ignoring case and their Device values
        /// are equal under ==. For example, "RESET" matches "reset" on the same device. Actions of
        /// any other type never match.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            if ((other is SendCommandAction) == false) return false;

            var cmd = other as SendCommandAction;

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
            // The reading is cleared before any lookup, so a failure below cannot leave the
            // previous reading on the item.
            item.OnInitialization = (context == TestScriptActionContext.Init);

            item.ActualValue = 0d;
            item.ActualResultText = null;

            var ecu = getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                // Fail if we don't have an ECU.
                throw new TestAbortException("Device " + this.Device + " not found."); 
            }

            // A missing channel aborts the whole test run, just like a missing device.
            var channel = getecuchannel(ecu, this.Key, item);
            if (channel == null)
            {
                throw new TestAbortException("Channel " + this.Key + "not found.");
            }

            // A failed snapshot becomes an action error, and the item keeps the cleared 0 and null
            // values.
            if (!channel.TakeSnapshot(ecu.System, 3))
            {
                throw new TestScriptActionException(this, item, "Realtime data couldn't be read from the ECU.");
            }

            // The scaled double feeds the value, range and margin checks. DecimalValue below feeds
            // the decimal, hex and bit checks.
            item.ActualValue = channel.DefiningUnitScaledValue;

            // The decimal value is stored before the text is built, so the Hexadecimal and Decimal
            // cases read this step's value.
            item.ActualDecimalValue = channel.DecimalValue;

            switch (this.Format)
            {
                case TestResultFormat.Hexadecimal:
                    // A decimal value of 255 is shown as "FFh".
                    item.ActualResultText = string.Format("{0:X}h", item.ActualDecimalValue);
                    break;

                case TestResultFormat.Decimal:
                    item.ActualResultText = item.ActualDecimalValue.ToString();
                    break;

                default:
                    // Any other format uses the channel's own text, including its unit symbol.
                    item.ActualResultText = channel.TextWithUnitSymbol;
                    break;
            }

            // Stores the channel's unit symbol so later steps can see which unit the reading is
            // in.
            item.LastMeasuredUnitSymbol = channel.DefiningUnitSymbol;
        }
    }

    // Retrieve last identifier
    [XmlType("retrieveLastIdentifier")]
    public class RetrieveLastIdentifierAction : TestMarginAction
    {
        /// <summary>
        /// Inherits Ideal and margin from TestMarginAction but overrides Execute. It only copies
        /// the equipment's current identifier into ActualResultText and sets no pass or fail
        /// status, so a later check has to judge it.
        /// </summary>
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var device = this.getdevicekeyedtesthardware<TestEquipment>(procedure, item);

            item.OnInitialization = (context == TestScriptActionContext.Init);

            item.ActualResultText = device.CurrentIdentifier; 
        }
    }
}
