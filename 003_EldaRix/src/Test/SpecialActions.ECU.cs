/*
 * Script actions that drive an ECU. They connect to a control or target unit, read or write its
 * identifier, serial number, bill-of-materials number and real-time clock, and allocate serial
 * numbers through an external database program. Each action is deserialized from the XML element
 * named by its XmlType. Its Execute looks up the keyed device, makes one call on the device's
 * System, and records the outcome on the TestItem and in the procedure's current status. Problems
 * that must stop the run throw TestAbortException or TestScriptActionException, while an ECU call
 * that returns a non-Success result is recorded as a Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.IO;

using EldaRix.IO;

namespace EldaRix.Test
{
    /// <summary>
    /// Builds one command-line argument for the external serial-number program started by the
    /// allocation actions below.
    /// </summary>
    internal static class ProcessArgument
    {
        /// <summary>
        /// Returns text without quotes when it is non-empty and has no space, tab or double quote.
        /// Otherwise it wraps the text in quotes, escaping it so the usual Windows argument parser
        /// reads back the same string.
        /// </summary>
        public static string Quote(object value)
        {
            // A null value becomes the empty string, which then fails the length test below and is
            // sent as an empty quoted pair.
            string text = value == null ? string.Empty : value.ToString();
            if (text.Length > 0 && text.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return text;

            // The inner replace doubles any backslashes that sit before a double quote and escapes
            // the quote, so a"b becomes a\"b and a\"b becomes a\\\"b. The outer replace doubles
            // trailing backslashes so they cannot escape the closing quote, turning C:\dir x\ into
            // "C:\dir x\\".
            return "\"" + Regex.Replace(Regex.Replace(text, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
        }
    }

    /// <summary>
    /// Shared connection logic for the control and target ECU actions; the four fields below come
    /// from XML and are passed straight to the procedure.
    /// </summary>
    public abstract class ConnectToECUBaseAction : TestScriptAction
    {
        [XmlAttribute("commstype")]
        public ConnectToECUCommsType CommsType;
        [XmlAttribute("port")]
        public int PortOrChannel;
        /// <summary>
        /// Nullable so a script can leave the CAN speed out and pass null to
        /// ConnectToTestECUSystem.
        /// </summary>
        [XmlElement("canSpeed")]
        public CANBaudRate? CANSpeed;
        [XmlElement("template")]
        public string TemplateFilename;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The last argument is true only when the action runs in the Init context.
            var ecu = procedure.ConnectToTestECUSystem(this.Device, this.CommsType, this.PortOrChannel, this.CANSpeed, this.TemplateFilename, context == TestScriptActionContext.Init);

            // The checks run in a fixed order: a null result means no interface could be created
            // at all, which is reported before any connection or template problem.
            if (ecu == null)
                throw new TestScriptActionException(this, item, string.Format("ConnectToECU Action: Couldn't not create interface for '{0}' ECU. Either the key, specified comms type or specified template is invalid.", this.Device));

            // An interface object exists, but either its Device or its System is missing, so this
            // case is reported as a wiring or power problem.
            if (ecu.Device == null || ecu.System == null)
                throw new TestScriptActionException(this, item, string.Format("Could not connect to '{0}' ECU, Comms type {1}, Port/channel {2}. Please check all hardware wiring and power-supply, then retry. If this is the ECU under test it is possible that it is malfunctioning.", this.Device, this.CommsType, this.PortOrChannel));

            // Reached only after a connection succeeded, so a missing template is reported
            // separately from a connection failure.
            if (ecu.Template == null)
                throw new TestScriptActionException(this, item, string.Format("ConnectToECU Action: No valid template file for '{0}' ECU could be loaded. If you specified a particular template file, make sure the filename spelling is correct and the template is installed in the correct folder.", this.Device));
        }
    }

    [XmlType("connectToControlECU")]
    public class ConnectToControlECUAction : ConnectToECUBaseAction
    {

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            base.Execute(procedure, item, context);
        }
    }

    [XmlType("connectToTargetECU")]
    public class ConnectToTargetECUAction : ConnectToECUBaseAction
    {
        /// <summary>
        /// Index is checked only in this class; the base Execute does not pass it to
        /// ConnectToTestECUSystem.
        /// </summary>
        [XmlElement("index")]
        public int? Index;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            base.Execute(procedure, item, context);

            // NumberOfTargets is set by AskUserForNumberOfTargetsAction. The check runs after the
            // base connection, so with two or more targets a missing index fails only once the
            // connection has already been made.
            if (procedure.NumberOfTargets > 1 && !this.Index.HasValue)
                throw new TestScriptActionException(this, item, "ConnectToTargetECU script error - You must specify the index of each target ECU for a procedure with more than one unit under test.");
        }
    }

    [XmlType("getECUIdentifier")]
    public class GetECUIdentifierAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // A null page means the Device key does not name an ECU in this procedure, which
            // aborts the whole run instead of failing the item.
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            string identifier;
            SystemResult result = page.System.GetIdentifier(out identifier);
            // OnInitialization is set after the ECU call, whatever its result, so both Pass and
            // Fail are tagged with the context.
            item.OnInitialization = context == TestScriptActionContext.Init;
            // On failure the SystemResult name becomes the error message and any earlier result
            // text is cleared.
            if (result == SystemResult.Success)
            {
                item.ActualResultText = identifier;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ErrorMessage = result.ToString();
                item.ActualResultText = null;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("getECUSerialNumber")]
    public class GetECUSerialNumberAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device not found.");

            string serialNumber;
            // The serial number comes back as text and is converted to a number only on success.
            SystemResult result = page.System.GetSerialNumber(out serialNumber);
            item.OnInitialization = context == TestScriptActionContext.Init;
            if (result == SystemResult.Success)
            {
                // Both numeric fields receive the same value. A reply that is not a decimal number
                // in uint range makes Convert.ToUInt32 throw instead of recording a Fail.
                item.ActualDecimalValue = item.ActualValue = Convert.ToUInt32(serialNumber);
                item.ActualResultText = serialNumber;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ErrorMessage = result.ToString();
                // On failure the decimal value is reset to 0, while ActualValue keeps whatever it
                // held before.
                item.ActualDecimalValue = 0L;
                item.ActualResultText = null;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("getECUBillOfMaterials")]
    public class GetECUBillOfMaterialsAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            string billOfMaterials;
            SystemResult result = page.System.GetBillOfMaterialsNumber(out billOfMaterials);
            item.OnInitialization = context == TestScriptActionContext.Init;
            if (result == SystemResult.Success)
            {
                item.ActualResultText = billOfMaterials;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ErrorMessage = result.ToString();
                item.ActualResultText = null;
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("setECUSerialNumber")]
    public class SetECUSerialNumberAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public uint Value;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            // The uint Value from the XML attribute is written as given, with no range check in
            // this action.
            SystemResult result = page.System.SetSerialNumber(this.Value);
            item.OnInitialization = context == TestScriptActionContext.Init;
            if (result == SystemResult.Success)
            {
                // On success the result text is the literal word Success; on failure both the
                // error message and the result text hold the SystemResult name.
                item.ActualResultText = "Success";
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ErrorMessage = result.ToString();
                item.ActualResultText = result.ToString();
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    [XmlType("setECUBillOfMaterials")]
    public class SetECUBillOfMaterialsAction : TestScriptAction
    {
        [XmlAttribute("value")]
        public string Value;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Both checks on the script value run before the device lookup, so a malformed BOM
            // aborts without touching the ECU.
            if (string.IsNullOrEmpty(this.Value))
                throw new TestAbortException("Must supply a valid BOM to set BOM number in ECU.");

            // For example, "1234567" (7 characters) or "123456789" (9 characters) aborts, while
            // any 8-character string is accepted, including non-digits.
            if (this.Value.Length != 8)
                throw new TestAbortException("Bill of Materials string must be exactly 8 characters.");

            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            SystemResult result = page.System.SetBillOfMaterialsNumber(this.Value);
            item.OnInitialization = context == TestScriptActionContext.Init;
            if (result == SystemResult.Success)
            {
                item.ActualResultText = "Success";
                procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
            }
            else
            {
                item.ErrorMessage = result.ToString();
                item.ActualResultText = result.ToString();
                procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
            }
        }
    }

    /// <summary>
    /// Gives the unit a new serial number from the database only when its current one is unreadable
    /// or out of range; a unit that already has a valid serial keeps it and passes.
    /// </summary>
    [System.Xml.Serialization.XmlType("setIfUnallocatedSerialNumberFromServer")]
    public class SetIfUnallocatedSerialNumberFromServerAction : TestScriptAction
    {
        /// <summary>
        /// Key is sent as the first argument of both the ALLOCATE and DEALLOCATE commands.
        /// </summary>
        [XmlAttribute("key")]
        public string Key;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            string curSN;
            SystemResult result = page.System.GetSerialNumber(out curSN);
            // The text is converted before the result is checked, so the range test below sees the
            // converted value even when the read failed.
            uint sn = Convert.ToUInt32(curSN);

            // this check uses an unsigned int to check for the bad test result of FFFFFFFF (-1 in signed terms).
            if (result != SystemResult.Success || sn == 0 || sn > 99999999)
            {
                // launch application with key
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = @"\\serialdb.example\Test-Server\Serial Numbers\Database\SerialNumberServer.exe";
                // ALLOCATE passes the key, the ECU identifier, the machine name with spaces
                // replaced by '-', the host application name and version, the procedure key and
                // the procedure's version, each quoted.
                proc.StartInfo.Arguments = string.Format(@"ALLOCATE {0} {1} {2} {3} {4} {5} {6}", ProcessArgument.Quote(this.Key), ProcessArgument.Quote(page.CurrentIdentifier), ProcessArgument.Quote(Environment.MachineName.Replace(' ', '-')), ProcessArgument.Quote(TestScript.HostApp), ProcessArgument.Quote(TestScript.HostAppVersion), ProcessArgument.Quote(procedure.Key), ProcessArgument.Quote(procedure.StrikeThoughVersion));
                // Start returning false means the program was not launched, which aborts with a
                // network hint.
                if (proc.Start())
                {
                    proc.WaitForExit();
                    // The exit code itself is the allocated serial. A negative code, cast to uint,
                    // becomes a value above 99999999 and so is treated as an error: -2 becomes
                    // 4294967294, and (int)sn shows -2 again in the message.
                    sn = (uint)proc.ExitCode;
                    if (sn == 0 || sn > 99999999)
                        throw new TestAbortException(string.Format("Serial number database server returned error code {0}", (int)sn));
                    // Only a serial in 1..99999999 reaches the ECU.
                    result = page.System.SetSerialNumber(sn);
                    if (result != SystemResult.Success)
                    {
                        // we allocated the SN but couldn't register it in the unit....
                        // so de-allocate it in the database.
                        proc.StartInfo.Arguments = string.Format(@"DEALLOCATE {0}", ProcessArgument.Quote(this.Key));
                        // The same Process object is reused with DEALLOCATE and the key, and only
                        // a failure to start counts as not deallocated. The exit code of the
                        // deallocation run is not read.
                        bool deallocated = false;
                        if (proc.Start())
                        {
                            proc.WaitForExit();
                            deallocated = true;
                        }
                        if (!deallocated)
                            throw new TestAbortException("WARNING! Failed to program serial number and also failed to deallocate from database. PLEASE STOP TESTING AND GET HELP FOR THIS ERROR.");
                        procedure.SetCurrentTestStatus(TestFunctionStatus.Fail);
                    }
                }
                else
                    throw new TestAbortException("Failed to launch serial number database server. Check network connection and retry.");
            }
            // The result fields are filled for both the unchanged serial and the newly allocated
            // one. The serial is shown as eight digits with leading zeros, so 1234 becomes
            // "00001234".
            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualDecimalValue = sn;
            item.ActualValue = sn;
            item.ActualResultText = string.Format("{0:D08}", sn);
            procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
        }
    }

    /// <summary>
    /// Lets the operator pick a serial from a pre-allocated list when the unit's own serial is
    /// unreadable or outside 1..99999999. The static m_lastselected is shared by every instance in
    /// the process and holds the last serial programmed, so the next run can preselect the
    /// following one.
    /// </summary>
    [XmlType("setIfUnallocatedSerialNumberFromPreAllocList")]
    public class SetIfUnallocatedSerialNumberFromPreAllocListAction : TestScriptAction
    {
        // ugly static to remember the last one we selected.
        protected static uint? m_lastselected = null;

        [XmlAttribute("key")]
        public string Key { get; set; }
        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The selection delegate is checked before the device lookup because the list step
            // cannot run without it.
            if (procedure.GetSelectionFromUser == null)
                throw new TestAbortException("UI reference not present (internal error).");
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            string curSN;
            SystemResult result = page.System.GetSerialNumber(out curSN);
            // As in the server action, the serial is converted before the read result is checked;
            // valid serials are 1..99999999.
            uint sn = Convert.ToUInt32(curSN);

            // this check uses an unsigned int to check for the bad test result of FFFFFFFF (-1 in signed terms).
            if (result != SystemResult.Success || sn == 0 || sn > 99999999)
            {
                // The external program writes the pre-allocated serials into this temporary file,
                // one per line.
                string tempFilename = Path.GetTempFileName();

                // launch application with key

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = @"\\serialdb.example\Test-Server\Serial Numbers\Database\SerialNumberServer.exe";
                // GET_PREALLOC takes only the key and the temp file path.
                proc.StartInfo.Arguments = string.Format(@"GET_PREALLOC {0} {1}", ProcessArgument.Quote(Key), ProcessArgument.Quote(tempFilename));

                if (proc.Start())
                {
                    proc.WaitForExit();
                    int exitCode = proc.ExitCode;
                    // Only a negative exit code is an error here; zero or a positive code means
                    // the file can be read.
                    if (exitCode < 0)
                        throw new TestAbortException(string.Format("Serial number database server returned error code {0} for pre-alloc list", (int)exitCode));

                    LinkedList<string> list = new LinkedList<string>();

                    StreamReader r = new StreamReader(tempFilename);

                    string line;
                    uint x;
                    while ((line = r.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Lines are trimmed and kept only if they parse as uint, then stored as
                        // eight-digit text. For example, " 42 " is listed as "00000042" and a
                        // blank or non-numeric line is skipped.
                        if (uint.TryParse(line, out x))
                        {
                            list.AddLast(string.Format("{0:D08}", x));
                        }
                    }

                    // -1 means no default selection, which is used when nothing was chosen before
                    // or the next serial is not in the list.
                    int selectedByDefault = -1;
                    if (m_lastselected.HasValue)
                    {
                        // If 1234 was programmed last, the list is searched for "00001235", and
                        // its position becomes the default.
                        uint nextSerialToTryToSelect = m_lastselected.Value + 1;
                        string s = string.Format("{0:D08}", nextSerialToTryToSelect);
                        var node = list.First;

                        int index = 0;
                        while (node != null)
                        {
                            if (node.Value == s)
                            {
                                selectedByDefault = index;
                                break;
                            }
                            ++index;
                            node = node.Next;
                        }
                    }

                    int v;

                    v = procedure.GetSelectionFromUser(
                        "Please select a Pre-Allocated Serial number from the list below:",
                        list,
                        selectedByDefault);

                    // A negative return from the selection delegate means no choice was made, and
                    // the test aborts before the ECU is touched.
                    if (v < 0)
                        throw new TestAbortException("You must select a serial number to continue the test. Aborting.");

                    // The selected string is parsed back to uint. ElementAt walks the linked list
                    // from the start to index v.
                    sn = Convert.ToUInt32(list.ElementAt(v));

                    // If programming fails, the test aborts before m_lastselected changes and
                    // before the database is told.
                    result = page.System.SetSerialNumber(sn);

                    if (result != SystemResult.Success)
                        throw new TestAbortException("Failed to program serial number.");

                    // m_lastselected is updated before REALLOCATE, so the next run's preselection
                    // advances even if the database step below fails.
                    m_lastselected = sn;

                    // REALLOCATE sends the key, the chosen serial, the ECU identifier and the same
                    // station and procedure details as ALLOCATE.
                    proc.StartInfo.Arguments = string.Format(@"REALLOCATE {0} {1} {2} {3} {4} {5} {6} {7}", ProcessArgument.Quote(Key), ProcessArgument.Quote(sn.ToString()), ProcessArgument.Quote(page.CurrentIdentifier), ProcessArgument.Quote(Environment.MachineName.Replace(' ', '-')), ProcessArgument.Quote(TestScript.HostApp), ProcessArgument.Quote(TestScript.HostAppVersion), ProcessArgument.Quote(procedure.Key), ProcessArgument.Quote(procedure.StrikeThoughVersion));
                    bool success = false;
                    if (proc.Start())
                    {
                        proc.WaitForExit();
                        // Success needs both a started process and an exit code of exactly 0;
                        // anything else aborts with the out-of-sync warning.
                        success = (0 == proc.ExitCode) ? true : false;
                    }
                    if (!success)
                        throw new TestAbortException("WARNING! Failed to re-allocate pre-allocated serial number in the database. Database may now be out of sync. If possible, stop testing and get help or at least log this error for follow-up.");
                }
                else
                    throw new TestAbortException("Failed to launch serial number database server. Check network connection and retry.");
            }
            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualDecimalValue = sn;
            item.ActualValue = sn;
            item.ActualResultText = string.Format("{0:D08}", sn);
            procedure.SetCurrentTestStatus(TestFunctionStatus.Pass);
        }
    }

    /// <summary>
    /// Sets the ECU clock to the PC's current UTC time and records the date and time sent.
    /// </summary>
    [XmlType("setRealtimeClockCurrentUTC")]
    public class SetRealtimeClockCurrentUTCAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            // DateTime.UtcNow is read once, so the value sent and the value displayed are the same
            // instant.
            DateTime dt = DateTime.UtcNow;
            item.OnInitialization = context == TestScriptActionContext.Init;

            // Each component is narrowed to the ECU call's types; milliseconds are sent but not
            // shown in the result text.
            if (page.System.SetRealtimeClock((ushort)dt.Year, (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, (ushort)dt.Millisecond) == SystemResult.Success)
            {
                item.ActualResultText = string.Format("{0} {1}", dt.ToShortDateString(), dt.ToShortTimeString());
                // This action sets item.Status directly rather than calling
                // procedure.SetCurrentTestStatus, and it leaves the result text unchanged on
                // failure.
                item.Status = TestFunctionStatus.Pass;
            }
            else
                item.Status = TestFunctionStatus.Fail;
        }
    }

    /// <summary>
    /// Sets the ECU clock to fixed values given as XML attributes.
    /// </summary>
    [XmlType("setRealtimeClock")]
    public class SetRealtimeClockAction : TestScriptAction
    {
        [XmlAttribute("year")]
        public ushort Year { get; set; }

        [XmlAttribute("month")]
        public byte Month { get; set; }

        [XmlAttribute("day")]
        public byte Day { get; set; }

        [XmlAttribute("hour")]
        public byte Hour { get; set; }

        [XmlAttribute("minute")]
        public byte Minute { get; set; }

        [XmlAttribute("second")]
        public byte Second { get; set; }

        [XmlAttribute("millisecond")]
        public ushort Millisecond { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            var page = this.getdevicekeyasECU(procedure, item);
            if (null == page)
                throw new TestAbortException("Device " + this.Device + " not found.");

            // Building the DateTime first means impossible values, such as month 13 or 30
            // February, throw ArgumentOutOfRangeException before anything is sent to the ECU.
            DateTime dt = new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
            item.OnInitialization = context == TestScriptActionContext.Init;

            // The raw attribute values, not the DateTime, are sent; the DateTime is used only to
            // format the result text.
            if (page.System.SetRealtimeClock(Year, Month, Day, Hour, Minute, Second, Millisecond) == SystemResult.Success)
            {
                item.ActualResultText = string.Format("{0} {1}", dt.ToShortDateString(), dt.ToShortTimeString());
                item.Status = TestFunctionStatus.Pass;
            }
            else
                item.Status = TestFunctionStatus.Fail;
        }
    }
}
