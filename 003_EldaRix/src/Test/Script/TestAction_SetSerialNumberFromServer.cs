using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EldaRix.IO;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Set target serial number to the next number allocated by the serial number server. If serial number already set then do nothing.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("setIfUnallocatedSerialNumberFromServer")]
    public class SetIfUnallocatedSerialNumberFromServerAction : SetSerialNumberActionBase
    {
        /// <summary>
        /// The raw attribute text is stored as given; the Key property resolves it through
        /// GetString each time it is read.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey;
        /// <summary>
        /// Key used to lookup serial number allocation on serial number server.
        /// </summary>
        public string Key
        {
            get { return GetString(varKey); }
        }

        /// <summary>
        /// Reads the unit's current serial number first and only asks the server for a new one when
        /// that number is missing, zero or above eight digits. A unit that already holds a valid
        /// number passes with the result text "Already Alloc'ed" and keeps its number.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem targetECU = getdevicekeyasECU();
            if (targetECU == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Device " + Device + " not found.");
            }

            // If serial number already set then nothing more to do.
            // Do not use serial number server if valid serial number is already present in the box.
            // The serial number server does not offer any way to retrieve previously allocated serial
            // numbers again or verify them, so the serial number that is present in the box already is used.
            SystemResult result;
            string serialNumberString;
            uint serial;
            bool bAlreadyAllocated = false;
            bool bWasPreAllocated = false;

            result = targetECU.System.GetSerialNumber(out serialNumberString);
            serial = StringUtility.ToUInt32OrZero(serialNumberString);
            // A valid serial number lies from 1 to 99999999, which fits in eight decimal digits.
            // Any read error, unparsable text (which gives zero) or a larger value counts as
            // unallocated.
            if (result != SystemResult.Success || serial == 0 || serial > 99999999)
            {
                Process getserial = new Process();
                getserial.StartInfo.FileName = @"\\serials.example\Test-Server\Serial Numbers\Database\SerialNumberServer.exe";
                // ALLOCATE <server-key> <device-serial-or-id> <pc-name> <origin-application> <origin-application-version>
                // [<purchase-order-number>] <procedure-key> <procedure-version>
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The argument order must match what the server expects: key, unit identifier, PC
                // name, host application, its version, an optional purchase order, then procedure
                // key and version. Values holding spaces would shift every later argument, so the
                // machine name has its spaces replaced with dashes.
                sb.Append("ALLOCATE ");
                sb.Append(Key);
                sb.Append(" ");
                sb.Append(targetECU.CurrentIdentifier);
                sb.Append(" ");
                sb.Append(Environment.MachineName.Replace(' ', '-'));
                sb.Append(" ");
                sb.Append(TestScript.HostApp);
                sb.Append(" ");
                sb.Append(TestScript.HostAppVersion);
                sb.Append(" ");
                // The purchase order is only passed when one has been set (above zero), so the
                // argument count varies between seven and eight.
                if (Context.Procedure.PurchaseOrderNumber > 0)
                {
                    sb.Append(Context.Procedure.PurchaseOrderNumber.ToString());
                    sb.Append(" ");
                }
                sb.Append(Context.Procedure.Key);
                sb.Append(" ");
                sb.Append(Context.Procedure.StrikeThoughVersion);
                getserial.StartInfo.Arguments = sb.ToString();
                if (getserial.Start())
                {
                    getserial.WaitForExit();
                    // A negative exit code becomes a very large uint after the cast, for example
                    // -3 becomes 4294967293, so the range check below catches both errors and
                    // zero. The message casts back to int so the original negative code is shown.
                    serial = (uint)getserial.ExitCode;    // Serial number allocation success result is the allocated number. Error code is negative.
                    if (serial == 0 || serial > 99999999)
                    {
                        throw new TestScriptActionException(this, this.Context,
                            String.Format("Serial number database server returned error code {0}", (int)serial));
                    }

                    // If programming the unit fails, the allocated number is handed back with
                    // DEALLOCATE so the server does not lose it. Only a failure to launch the
                    // server is treated as an error here; the DEALLOCATE exit code is not checked.
                    result = setserialnumber(targetECU, serial);
                    if (result != SystemResult.Success)
                    {
                        // Failed to set serial number? Better give the number back!
                        getserial.StartInfo.Arguments = String.Format("DEALLOCATE {0}", Key);
                        bool ok = false;
                        if (getserial.Start())
                        {
                            getserial.WaitForExit();
                            ok = true;
                        }
                        if (!ok)
                        {
                            throw new TestScriptActionException(this, this.Context,
                                "WARNING! Failed to program serial number and also failed to deallocate from database. PLEASE STOP TESTING AND GET HELP FOR THIS ERROR.");
                        }
                    }
                    else
                    {
                        // The pre-allocated flag is cleared here, so only a freshly allocated
                        // number is written to the results below.
                        bAlreadyAllocated = true;
                        bWasPreAllocated = false;
                    }
                }
                else
                {
                    throw new TestScriptActionException(this, this.Context,
                        "Failed to launch serial number database server. Check network connection and retry.");
                }
            }
            else
            {
                bAlreadyAllocated = true;
                bWasPreAllocated = true;
            }

            // When the unit could not be programmed, the flag stays false and the action fails
            // with the programming result instead of throwing.
            if (bAlreadyAllocated)
            {
                if (!bWasPreAllocated)
                {
                    SetResult(serial);
                    if (Format == TestResultFormat.Padded8Digit)
                    {
                        // Padded8Digit replaces the numeric result with text, for example 1234
                        // becomes "00001234".
                        SetResult(String.Format("{0:D08}", serial));
                    }
                }
                else
                {
                    SetResult("Already Alloc'ed");
                }
                SetResult(TestFunctionStatus.Pass);
                // The cast is exact because serial is at most 99999999.
                Context.Procedure.AddTargetSerialNumber((int)serial, Device);
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, result.ToString());
            }
        }
    }


    /// <summary>
    /// Set target serial number to the next number from a counter file on the network.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("setECUSerialNumberFromCounterFile")]
    public class SetECUSerialNumberFromCounterFileAction : SetSerialNumberActionBase
    {
        [System.Xml.Serialization.XmlAttribute("path")]
        public string varPath { get; set; }
        /// <summary>
        /// Path to counter file to read and increment (lock throughout).
        /// </summary>
        public string Path { get { return GetString(varPath); } }

        [System.Xml.Serialization.XmlAttribute("skipifset")]
        public string varSkipIfSet { get; set; }
        /// <summary>
        /// If serial number already present in the unit then skip counter file update and nothing else to do.
        /// </summary>
        public bool SkipIfSet { get { return GetBool(varSkipIfSet); } }

        /// <summary>
        /// Opens the counter file for read and write and retries for up to 7.5 seconds, because
        /// another test station may hold the file at the same moment. On success the stream is left
        /// open and the caller must pass it to setbackserialnumbertofile. On failure the stream is
        /// closed and null, and the serial number is zero.
        /// </summary>
        protected bool getserialnumberfromfile(string path, bool preincrement, out FileStream stream, out uint serialnumber)
        {
            DateTime start = DateTime.Now;
            serialnumber = 0;
            stream = null;
            // This loop retries straight away with no pause between attempts.
            while (stream == null && (DateTime.Now - start).TotalMilliseconds <= 7500)
            {
                try
                {
                    stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch (Exception ex)
                {
                    // Access denied might be another process accessing the file at the same time. Try again.
                    ex.ToString();
                    stream = null;
                }
            }
            if (stream == null)
            {
                return false;
            }

            try
            {
                stream.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(stream);
                // The first line of the file holds the counter. An empty file makes ReadLine
                // return null, which throws, and this is caught below as a read failure.
                string content = reader.ReadLine().Trim();
                serialnumber = UInt32.Parse(content);
                // With preincrement, a file holding 00001234 yields 1235. Reaching 100000000 is
                // rejected so the value still fits in eight digits.
                if (preincrement) serialnumber++;
                if (serialnumber > 99999999)
                {
                    throw new Exception("Serial number invalid.");
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                stream.Close();
                stream = null;
                serialnumber = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the value back as eight zero-padded digits from the start of the file and always
        /// closes the stream. Because the value is always eight digits, it overwrites the previous
        /// eight-digit content exactly.
        /// </summary>
        protected bool setbackserialnumbertofile(FileStream stream, uint serialnumber)
        {
            try
            {
                stream.Seek(0, SeekOrigin.Begin);
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(String.Format("{0:D08}", serialnumber));
                writer.Flush();
                stream.Close();
            }
            catch (Exception ex)
            {
                ex.ToString();
                stream.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The counter file stays open from the read until the write-back, so no other station can
        /// take the same number in between.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem targetECU = getdevicekeyasECU();
            if (targetECU == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Device " + Device + " not found.");
            }

            // The unit is treated as already numbered only when its serial number reads back
            // without error and lies from 1 to 99999999.
            if (SkipIfSet)
            {
                // If serial number already set on the box then skip this.
                SystemResult result;
                string serialNumberString;
                uint present;

                result = targetECU.System.GetSerialNumber(out serialNumberString);
                if (result == SystemResult.Success && UInt32.TryParse(serialNumberString, out present)
                    && present >= 1 && present <= 99999999)
                {
                    SetAsDone();
                    return;
                }
            }

            // The incremented number is written back even when programming the unit fails, so that
            // number is used up.
            FileStream stream;
            uint serialnumber;
            if (!getserialnumberfromfile(Path, true, out stream, out serialnumber))
            {
                throw new TestScriptActionException(this, this.Context,
                    String.Format("Failed to read serial number from counter file {0}", Path));
            }

            SystemResult res;
            res = setserialnumber(targetECU, serialnumber);
            if (res == SystemResult.Success)
            {
                SetAsDone();
                Context.Procedure.AddTargetSerialNumber((int)serialnumber, Device);
            }
            else
            {
                SetResult(TestFunctionStatus.Fail, res.ToString());
            }

            // The write-back closes the stream, so it must run on both the pass path and the fail
            // path.
            if (!setbackserialnumbertofile(stream, serialnumber))
            {
                throw new TestScriptActionException(this, this.Context,
                    String.Format("Failed to write back serial number {0} to counter file {1}. File may now need manual verification.", serialnumber, Path));
            }
        }
    }


    /// <summary>
    /// Present a selection list with the available pre-allocated serial numbers from the server. If a number is selected
    /// from the list then this is allocated into the target box as serial number. If an ECU serial number is already set
    /// then nothing is done. If the server is not available then an error is raised.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("setIfUnallocatedSerialNumberFromPreAllocList")]
    public class SetIfUnallocatedSerialNumberFromPreAllocListAction : SetSerialNumberActionBase
    {
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Key used to lookup serial number allocation on serial number server.
        /// </summary>
        public string Key { get { return GetString(varKey); } }

        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to ask user with.
        /// </summary>
        public string Message { get { return GetString(varMessage); } }

        /// <summary>
        /// Last serial number selected. If non-null then pre-select next number in the list on next use.
        /// </summary>
        protected static uint? m_lastselected = null;

        /// <summary>
        /// When the unit has no valid serial number, this asks the server for the pre-allocated
        /// numbers, lets the operator pick one, programs it into the unit and then tells the server
        /// with REALLOCATE.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetSelectionFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "UI reference not present (internal error).");
            }

            TestECUSystem targetECU = getdevicekeyasECU();
            if (targetECU == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Device " + Device + " not found.");
            }

            // If serial number already set then nothing more to do.
            // Do not use serial number server if valid serial number is already present in the box.
            // The serial number server does not offer any way to retrieve previously allocated serial
            // numbers again or verify them, so the serial number that is present in the box already is used.
            SystemResult result;
            uint serial;
            string serialNumberString;

            result = targetECU.System.GetSerialNumber(out serialNumberString);
            serial = StringUtility.ToUInt32OrZero(serialNumberString);
            if (result != SystemResult.Success || serial == 0 || serial > 99999999)
            {
                // GetTempFileName creates an empty file, and the server is given that path to
                // write the list into.
                string temp_filename = System.IO.Path.GetTempFileName();

                // Use counter server to get the pre-alloc list. Return is an indication of error or number of pre-alloc serial numbers.
                Process prealloclist = new Process();
                prealloclist.StartInfo.FileName = @"\\serials.example\Test-Server\Serial Numbers\Database\SerialNumberServer.exe";
                prealloclist.StartInfo.Arguments = String.Format("GET_PREALLOC {0} {1}", Key, temp_filename);
                if (prealloclist.Start())
                {
                    prealloclist.WaitForExit();
                    // A count of zero is not an error. The list may then be empty, and the
                    // selection dialog must handle that.
                    int preallocCount = prealloclist.ExitCode;   // Negative is an error (might just be can't find list!).
                    if (preallocCount < 0)
                    {
                        throw new TestScriptActionException(this, this.Context,
                            String.Format("Serial number database server returned error code {0} for pre-alloc list", preallocCount));
                    }

                    // Read in contents of pre-alloc list temp file and build into a LinkedList<string> to be
                    // passed to the UI to select an item from. Pad all numbers back out to 8 digits again.
                    LinkedList<string> choices = new LinkedList<string>();
                    System.IO.StreamReader reader = new System.IO.StreamReader(temp_filename);
                    string line;
                    uint number;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Lines that do not parse as numbers are skipped. Each number is padded to
                        // eight digits to match the text compared for the preselection below.
                        if (UInt32.TryParse(line, out number))
                        {
                            choices.AddLast(String.Format("{0:D08}", number));
                        }
                    }

                    // If last used choice is now present in the list then preselect next-in-sequence number
                    // (otherwise ask user from scratch).
                    int preselect = -1;
                    if (m_lastselected != null)
                    {
                        // If the last pick was 00001234, the entry "00001235" is preselected when
                        // it appears in the list; otherwise the preselection stays -1.
                        uint nextin_sequence = m_lastselected.Value + 1;
                        string nextin_sequenceString = String.Format("{0:D08}", nextin_sequence);
                        LinkedListNode<string> node = choices.First;
                        int p = 0;
                        while (node != null)
                        {
                            if (node.Value == nextin_sequenceString)
                            {
                                preselect = p;
                                break;
                            }
                            node = node.Next;
                            p++;
                        }
                    }

                    // Ask the user and enforce answer.
                    int choice = Context.Procedure.GetSelectionFromUser(
                        "Please select a Pre-Allocated Serial number from the list below:",
                        choices, preselect);
                    if (choice < 0)
                    {
                        throw new TestScriptActionException(this, this.Context,
                            "You must select a serial number to continue the test. Aborting.");
                    }
                    // The chosen index indexes the same list that was shown to the operator.
                    serial = StringUtility.ToUInt32OrZero(choices.ElementAt(choice));
                    result = setserialnumber(targetECU, serial);
                    if (result != SystemResult.Success)
                    {
                        throw new TestScriptActionException(this, this.Context,
                            "Failed to program serial number.");
                    }
                    // This is only recorded after the unit has been programmed successfully.
                    m_lastselected = serial;

                    // Pre-allocated number selected and written into the box. Re-allocate it in the counter server database.
                    prealloclist.StartInfo.Arguments = String.Format("REALLOCATE {0} {1} {2} {3} {4} {5} {6} {7}", Key,
                        serial,
                        targetECU.CurrentIdentifier,
                        Environment.MachineName.Replace(' ', '-'),
                        TestScript.HostApp, TestScript.HostAppVersion,
                        Context.Procedure.Key, Context.Procedure.StrikeThoughVersion);
                    bool ok = false;
                    if (prealloclist.Start())
                    {
                        prealloclist.WaitForExit();
                        ok = prealloclist.ExitCode == 0;    // Exit code indicates success or failure.
                    }
                    if (!ok)
                    {
                        throw new TestScriptActionException(this, this.Context,
                            "WARNING! Failed to re-allocate pre-allocated serial number in the database. Database may now be out of sync. If possible, stop testing and get help or at least log this error for follow-up.");
                    }
                }
                else
                {
                    throw new TestScriptActionException(this, this.Context,
                        "Failed to launch serial number database server. Check network connection and retry.");
                }
            }

            // If allocated serial number already present on box or newly allocated serial number correctly allocated
            // in the database (and the ECU now has a valid serial number) then indicate pass.
            SetResult(serial);
            if (Format == TestResultFormat.Padded8Digit)
            {
                SetResult(String.Format("{0:D08}", serial));
            }
            SetResult(TestFunctionStatus.Pass);
            Context.Procedure.AddTargetSerialNumber((int)serial, Device);
        }
    }
}
