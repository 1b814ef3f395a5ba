/*
 * Base of every script action: attributes are kept as raw strings and expanded through the run's
 * context each time a typed getter reads them, and the getters turn any parse error into
 * TestAbortException. PostRead must run after loading so Script is set, and each Execute sets
 * Context before the getters are used. The SetResult family writes readings into the current test
 * item, the protected helpers resolve equipment, commands, channels and tables by upper-cased key,
 * and ManageCleanup keeps the procedure's cleanup script in step with the actions that have run.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Globalization;
using System.Management;
using Microsoft.Win32;
using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.EC3.Data;
using EldaRix.IO;
using EldaRix.Test;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    // XmlSerializer reads a derived action from a script only if its type is listed here, so a new
    // action type needs its own XmlInclude as well as its XmlType name.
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
        // Set by PostRead and read by getscriptcommand and ManageCleanup, so those fail if
        // PostRead has not been called.
        [XmlIgnore()]
        public TestScript Script { get; set; }

        /// <summary>
        /// The context of the run this action is executing in; set by Execute.
        /// </summary>
        [XmlIgnore()]
        public TestContext Context { get; protected set; }

        // Kept unexpanded; Device expands it on every read, so a dev value such as {ecu} follows
        // the variable's current value.
        [XmlAttribute("dev")]
        public string varDevice { get; set; }
        public string Device { get { return GetString(varDevice); } }

        // Parsed case-insensitively into TestResultFormat; when absent the enum's default is used,
        // which decides the result text in SetResult(long) and SetResult(Channel).
        [XmlAttribute("form")]
        public string varFormat { get; set; }
        public TestResultFormat Format { get { return GetEnum<TestResultFormat>(varFormat); } }

        [XmlIgnore()]
        public string TestItemKey { get; set; }

        // Derived actions return true to have ManageCleanup queue the action given by
        // getCleanupAction.
        [XmlIgnore()]
        public virtual bool ShouldCleanup { get { return false; } }

        public virtual void PostRead(TestScript script)
        {
            Script = script;
        }

        // Every concrete action overrides this and calls it first, so the context is in place
        // before the action reads its attributes.
        public virtual void Execute(TestContext context)
        {
            Context = context;
        }

        #region Attribute values

        /// <summary>
        /// Expands the {variables} in an attribute value. Before the action has run there is no
        /// context, and the text is returned as written.
        /// </summary>
        public string GetString(string var)
        {
            if (Context == null) return var;
            return Context.ExpandVariables(var);
        }

        public bool GetBool(string var)
        {
            // Empty or missing text is false, and 1 and 0 are accepted besides bool.Parse's
            // case-insensitive true and false; yes, for example, aborts with "yes was expected to
            // be true or false."
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return false;
            if (s == "1") return true;
            if (s == "0") return false;
            return parse(s, "true or false", x => bool.Parse(x));
        }

        public double GetDouble(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0d;
            // Invariant culture makes 1.5 read as one and a half whatever the PC's locale, and
            // Float style also accepts exponents such as 2e3 (2000) but not thousands separators.
            return parse(s, "a number", x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        public int GetDec32(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            // Integer style allows a sign and surrounding spaces only, so 0x10 aborts, and a value
            // beyond the int range such as 3000000000 overflows and aborts too.
            return parse(s, "decimal", x => int.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public long GetDec64(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0L;
            return parse(s, "decimal", x => long.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public byte GetDecU8(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            // Anything outside 0 to 255, such as 256 or -1, aborts the run.
            return parse(s, "decimal", x => byte.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public ushort GetDecU16(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            return parse(s, "decimal", x => ushort.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public uint GetDecU32(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            return parse(s, "decimal", x => uint.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public ushort GetHexU16(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            // Base 16 conversion accepts an optional 0x prefix, so 1A and 0x1A both give 26, while
            // 10000 overflows a ushort and aborts.
            return parse(s, "hexadecimal", x => Convert.ToUInt16(x, 16));
        }

        public uint GetHexU32(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0;
            // Goes through readhex, which gives the same message but parses the expanded text
            // without the trim that parse applies.
            return readhex(s);
        }

        public long GetHex64(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0L;
            // Sixteen hex digits are read as a two's-complement bit pattern, so FFFFFFFFFFFFFFFF
            // gives -1.
            return parse(s, "hexadecimal", x => Convert.ToInt64(x, 16));
        }

        public long GetBin64(string var)
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return 0L;
            // Base 2 conversion, so 101 gives 5.
            return parse(s, "binary", x => Convert.ToInt64(x, 2));
        }

        public T GetEnum<T>(string var) where T : struct
        {
            string s = GetString(var);
            if (string.IsNullOrEmpty(s)) return default(T);
            // Names match regardless of case, so hexadecimal selects Hexadecimal; Enum.Parse also
            // takes a numeric string, and the abort message lists every name of the enum.
            return parse(s, "one of " + string.Join(", ", Enum.GetNames(typeof(T))), x => (T)Enum.Parse(typeof(T), x, true));
        }

        private T parse<T>(string input, string expected, Func<string, T> parser)
        {
            try
            {
                // The trim lets values written with spaces parse, while the message below quotes
                // the input untrimmed; any exception, format or overflow alike, becomes the same
                // abort.
                return parser(input.Trim());
            }
            catch
            {
                throw new TestAbortException(string.Format("{0} was expected to be {1}.", input, expected));
            }
        }

        #endregion

        #region Results

        public void SetResult(TestFunctionStatus status)
        {
            // The status goes through the procedure's current test rather than straight into
            // Context.Item.
            Context.Procedure.SetCurrentTestStatus(status);
        }

        public void SetResult(TestFunctionStatus status, string text)
        {
            // The text is stored before the status, so it is already in place when the procedure
            // records the status.
            SetResult(text);
            SetResult(status);
        }

        public void SetResult(string text)
        {
            // With no current item the result is dropped; OnInitialization marks items whose
            // result came from the Init phase.
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            Context.Item.ActualResultText = text;
        }

        public void SetResult(double value)
        {
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            Context.Item.ActualValue = value;
            // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
            Context.Item.ActualDecimalValue = (long)value;
        }

        public void SetResult(double value, int decimals)
        {
            SetResult(value);
            // The numeric fields keep the full value, while the text is what Maths.Truncate
            // returns for the given number of decimals.
            SetResult(Maths.Truncate(value, decimals, true).ToString());
        }

        // One reading given in all three forms at once: scaled, whole number and text.
        public void SetResult(double value, long decimalvalue, string text)
        {
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            Context.Item.SetActualResultAllFormats(value, decimalvalue, text);
        }

        public void SetResult(long value)
        {
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            Context.Item.ActualValue = value;
            Context.Item.ActualDecimalValue = value;

            // Only Hexadecimal and Binary write text, so other formats leave ActualResultText as
            // it was; 255 becomes FFh or 0b11111111, and -1 becomes sixteen F digits or sixty-four
            // ones.
            switch (this.Format)
            {
                case TestResultFormat.Hexadecimal:
                    Context.Item.ActualResultText = string.Format("{0:X}h", value);
                    break;

                case TestResultFormat.Binary:
                    Context.Item.ActualResultText = "0b" + Convert.ToString(value, 2);
                    break;
            }
        }

        public void SetResult(Channel channel)
        {
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            // The raw decimal value and the value scaled to the channel's defining unit are both
            // kept, with that unit's symbol.
            Context.Item.ActualDecimalValue = channel.DecimalValue;
            Context.Item.ActualValue = channel.DefiningUnitScaledValue;
            SetUnit(channel.DefiningUnitSymbol);

            // Hexadecimal prints the raw value, so 4660 becomes 1234h; Decimal prints it plainly,
            // and any other format, Binary included, uses the channel's own text with its unit
            // symbol.
            switch (this.Format)
            {
                case TestResultFormat.Hexadecimal:
                    Context.Item.ActualResultText = string.Format("{0:X}h", Context.Item.ActualDecimalValue);
                    break;

                case TestResultFormat.Decimal:
                    Context.Item.ActualResultText = Context.Item.ActualDecimalValue.ToString();
                    break;

                default:
                    Context.Item.ActualResultText = channel.TextWithUnitSymbol;
                    break;
            }
        }

        // A table cell read from the ECU, already formatted as its text.
        public void SetResult(EldaRix.Data.DataCell cell)
        {
            if (Context.Item == null) return;
            Context.Item.OnInitialization = (Context.Phase == TestProcedurePhase.Init);
            // The scaled value is preferred, then the decimal one, then 0; when Decimal is missing
            // it is taken from the scaled value, so Scaled 2.5 gives decimal 2.
            double value = cell.Scaled ?? (double)(cell.Decimal ?? 0);
            Context.Item.SetActualResultAllFormats(value, cell.Decimal ?? (long)value, cell.Text);
        }

        public void SetExpectedText(string text)
        {
            // These setters, like the result setters, do nothing when there is no current item.
            if (Context.Item == null) return;
            Context.Item.ExpectedResultText = text;
        }

        public void SetDevice(string device)
        {
            if (Context.Item == null) return;
            Context.Item.Device = device;
        }

        public void SetUnit(string unit)
        {
            if (Context.Item == null) return;
            Context.Item.Unit = unit;
        }

        // Steps that do a job rather than measure something pass once the job is done.
        public void SetAsDone()
        {
            // Text and status together, with the text stored first.
            SetResult(TestFunctionStatus.Pass, "Done");
        }

        public void WriteLine(string text, params string[] args)
        {
            // The arguments are handed to Context.Out.WriteLine along with the text.
            Context.Out.WriteLine(text, args);
        }

        public void WriteOut(string text)
        {
            Context.Out.Write(text);
        }

        #endregion

        // Any exception from the lookup is reported with the key; a lookup that returns null is
        // passed on, and callers such as setPSUOnOff check for it.
        protected T gettesthardware<T>(string key)
            where T : TestEquipment
        {
            try
            {
                return Context.Procedure.GetTestEquipment<T>(key);
            }
            catch
            {
                throw new TestScriptActionException(this, Context, string.Format("The test equipment device with key {0} could not be resolved.", key));
            }
        }

        protected T getdevicekeyedtesthardware<T>()
            where T : TestEquipment
        {
            try
            {
                // Equipment is looked up by the dev key in upper case; a missing dev key makes
                // ToUpper throw, which is reported as an unresolved key like any other failure.
                return Context.Procedure.GetTestEquipment<T>(Device.ToUpper());
            }
            catch
            {
                throw new TestScriptActionException(this, Context, string.Format("The test equipment device with key {0} could not be resolved.", Device));
            }
        }

        protected TestECUSystem getdevicekeyasECU()
        {
            return getdevicekeyedtesthardware<TestECUSystem>();
        }

        protected Ec3CommandFunction getscriptcommand(TestECUSystem ecu, string key)
        {
            try
            {
                // The key is upper-cased before the lookups, and the error message below quotes it
                // in that form.
                key = key.ToUpper();

                // A command defined in the script takes precedence over the template's function of
                // the same key; a key found in neither makes the indexer throw, which becomes the
                // not-found error.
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
                throw new TestScriptActionException(this, Context, string.Format("The script command with key {0} could not be found.", key));
            }
        }

        protected Channel getecuchannel(TestECUSystem ecu, string key)
        {
            try
            {
                // Each call wraps the template's user item in a new Channel, keyed in upper case
                // like the commands.
                return new Channel(ecu.Template.UserInterface.UserItems[key.ToUpper()]);
            }
            catch
            {
                throw new TestScriptActionException(this, Context, string.Format("The ECU channel with key {0} could not be resolved.", key));
            }
        }

        protected ECUTable getecutable(TestECUSystem ecu, string key)
        {
            try
            {
                return new ECUTable(ecu.Template.UserInterface.UserItems[key.ToUpper()]);
            }
            catch
            {
                throw new TestScriptActionException(this, Context, string.Format("The ECU table with key {0} could not be resolved.", key));
            }
        }

        // The logged-data analysis actions work on the CSV file selected in the procedure's logged
        // data set.
        protected LoggerAnalysisCSVFile getcurrentloggeddata()
        {
            var set = Context.Procedure.LoggedDataSet;
            // Both a missing set and a set with no file selected give the same instruction to the
            // user.
            if (set == null || set.CurrentFile == null)
            {
                throw new TestScriptActionException(this, Context, "No logged data selected. Load logged data, or use openLoggedDataSet and selectLoggedDataSessionOffset first.");
            }
            return set.CurrentFile;
        }

        protected uint readhex(string input)
        {
            try
            {
                // Base 16 with an optional 0x prefix, so FFFFFFFF gives 4294967295, while nine or
                // more significant digits overflow and abort.
                return Convert.ToUInt32(input, 16);
            }
            catch
            {
                throw new TestAbortException(string.Format("{0} was expected to be hexadecimal.", input));
            }
        }

        public virtual void ManageCleanup()
        {
            // Actions of the cleanup script itself leave the cleanup list unchanged.
            if (Script.IsCleanupScript == true) return;

            LinkedListNode<TestScriptAction> next;

            for (var node = Context.Procedure.CleanupScript.Actions.First;
                 node != null;
                 node = next)
            {
                // Next is saved first because removing a node detaches it and its Next then reads
                // null, which would end the walk early.
                next = node.Next;

                // Every queued cleanup action this one matches is dropped, so earlier matching
                // entries do not remain next to the one queued below.
                if (this.MatchesForCleanup(node.Value) == true)
                {
                    Context.Procedure.CleanupScript.Actions.Remove(node);
                }
            }

            if (ShouldCleanup == true)
            {
                var newcleanup = this.getCleanupAction();

                if (newcleanup == null) return;

                // The new action goes to the front, ahead of those queued by actions that ran
                // earlier.
                Context.Procedure.CleanupScript.AddActionFirst(newcleanup);
            }
        }

        protected virtual TestScriptAction getCleanupAction()
        {
            // No cleanup by default; actions that set ShouldCleanup supply theirs here.
            return null;
        }

        public virtual bool MatchesForCleanup(TestScriptAction other)
        {
            // By default an action matches no queued cleanup, so ManageCleanup removes nothing for
            // it.
            return false;
        }
    }
}
