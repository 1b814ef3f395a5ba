/*
 * Defines the script actions, read from XML, that drive an ECU over its data link and configure a
 * link simulator during a test procedure. Each action's Execute first resolves its target device:
 * ECU actions use getdevicekeyasECU, and simulator actions use getdevicekeyedtesthardware. ECU
 * actions then load or build the data and pass it to procedure methods such as SendTable,
 * SendDataFile, EraseCode, SendCode and WaitForTime. A missing device, channel or map raises
 * TestAbortException, while runtime failures raise TestScriptActionException. Unlock and simulator
 * start actions call ManageCleanup once they succeed and supply the matching lock or stop action
 * as their cleanup.
 */
namespace EldaRix.Test
{
    using System;
    using System.Xml.Serialization;

    using EldaRix;
    using EldaRix.Collections;
    using EldaRix.Data;
    using EldaRix.EC3;
    using EldaRix.EC3.Data;
    using EldaRix.IO;
    using EldaRix.IO.Serial.ObmenixRs422;
    using EldaRix.Logging.Onboard;
    using EldaRix.Test.Equipment;

    /// <summary>
    /// Polls one ECU channel until its scaled value falls inside [Minimum, Maximum] or MaximumTime
    /// runs out. Elapsed time is compared as TotalMilliseconds, so MaximumTime and
    /// ControlCommandTime are in milliseconds. It can optionally guard against overshoot and send a
    /// control command partway through the wait.
    /// </summary>
    [XmlType("waitForChannelInRange")]
    public class WaitForChannelInRangeAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }
        [XmlAttribute("min")]
        public double Minimum { get; set; }
        [XmlAttribute("max")]
        public double Maximum { get; set; }
        [XmlAttribute("message")]
        public string Message { get; set; }
        [XmlAttribute("maxtime")]
        public double MaximumTime { get; set; }
        /// <summary>
        /// When set, this acts as an overshoot guard. True means the value must approach from
        /// below, so a value above Maximum aborts. False means it must approach from above, so a
        /// value below Minimum aborts. Null disables the check.
        /// </summary>
        [XmlElement("isIncreasing")]
        public bool? IsIncreasing { get; set; }
        /// <summary>
        /// Delay in milliseconds from the start of the wait before ControlCommand is sent. It is
        /// ignored when ControlCommand is empty.
        /// </summary>
        [XmlElement("controlCommandTime")]
        public double? ControlCommandTime { get; set; }
        [XmlElement("controlCommand")]
        public string ControlCommand { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            Channel channel = this.getecuchannel(ecu, this.Key, item);
            if (channel == null)
            {
                throw new TestAbortException("Channel " + this.Key + "not found.");
            }

            Ec3CommandFunction cmdFunction = null;

            // The command is resolved before any waiting starts, so a bad command name aborts the
            // action immediately instead of after a partial wait.
            if (!string.IsNullOrEmpty(this.ControlCommand))
            {
                cmdFunction = this.getscriptcommand(ecu, this.ControlCommand, item);
                if (cmdFunction == null)
                {
                    throw new TestAbortException("ControlCommand " + this.ControlCommand + " not found.");
                }
            }

            // Resets the progress display to zero out of MaximumTime before the first read.
            procedure.SetProgress(this.Message, this.MaximumTime, 0);

            string status;
            DateTime start = DateTime.Now;
            TimeSpan elapsed = TimeSpan.FromSeconds(0);
            bool commandSent = false;
            bool reachedTarget = false;

            do
            {
                // A failed read ends the action at once; the loop never retries on the next pass.
                if (!channel.TakeSnapshot(ecu.System, 3))
                {
                    throw new TestScriptActionException(this, item, "Realtime data couldn't be read from the ECU during wait for channel value action.");
                }

                // The guard runs before the range test. For example, with IsIncreasing true, Min
                // 10 and Max 20, a reading of 25 throws here rather than waiting for the value to
                // come back down.
                if (this.IsIncreasing != null)
                {
                    if (this.IsIncreasing == true && channel.DefiningUnitScaledValue > this.Maximum)
                    {
                        throw new TestScriptActionException(this, item, "While waiting for channel value to increase, the value was higher than the maximum allowed.");
                    }
                    if (this.IsIncreasing == false && channel.DefiningUnitScaledValue < this.Minimum)
                    {
                        throw new TestScriptActionException(this, item, "While waiting for channel value to decrease, the value was lower than the minimum allowed.");
                    }
                }

                elapsed = DateTime.Now - start;
                // The status text is built from the most recent snapshot and reused for the
                // progress update after the sleep.
                status = string.Format("{0}. Current={1}, TargetMin={2}, TargetMax={3}", this.Message, channel.TextWithUnitSymbol, this.Minimum, this.Maximum);

                // Both bounds are inclusive. A hit fills the progress bar to MaximumTime and
                // leaves the loop with reachedTarget set.
                if (channel.DefiningUnitScaledValue >= this.Minimum && channel.DefiningUnitScaledValue <= this.Maximum)
                {
                    procedure.SetProgress(status, this.MaximumTime, this.MaximumTime);
                    reachedTarget = true;
                    break;
                }

                // While we haven't reached target, send "control command" at defined time from start.
                if (!string.IsNullOrEmpty(this.ControlCommand))
                {
                    if (this.ControlCommandTime != null)
                    {
                        // Once elapsed reaches ControlCommandTime, the command is sent again on
                        // every later pass until the target is reached or time runs out.
                        // commandSent only records that at least one send happened. For example,
                        // with ControlCommandTime 2000 and MaximumTime 10000, sends repeat roughly
                        // every 500 ms after the two-second mark.
                        if (elapsed.TotalMilliseconds >= this.ControlCommandTime.Value)
                        {
                            SystemResult result = ecu.System.SendCommandDirect(cmdFunction.CommandCode, 0, cmdFunction.CommandString, 0, 0u);
                            if (result != SystemResult.NoError)
                            {
                                throw new TestScriptActionException(this, item, result.ToString());
                            }

                            commandSent = true;
                        }
                    }
                }

                // Because of this fixed pause, readings come about every 500 ms plus read time.
                // Being a do-while, the body runs once even when MaximumTime is 0.
                System.Threading.Thread.Sleep(500);

                // Elapsed is recomputed after the sleep, so the loop condition and the progress
                // bar both include the pause.
                elapsed = DateTime.Now - start;
                procedure.SetProgress(status, this.MaximumTime, elapsed.TotalMilliseconds);

            } while (elapsed.TotalMilliseconds < this.MaximumTime);

            // If the command was configured but never sent in the loop, it is sent once here. That
            // covers a null ControlCommandTime, a target reached before the send time, or a
            // timeout that came first. So a configured command is sent even when the target was
            // already reached.
            if (!string.IsNullOrEmpty(this.ControlCommand) && !commandSent)
            {
                SystemResult result = ecu.System.SendCommandDirect(cmdFunction.CommandCode, 0, cmdFunction.CommandString, 0, 0u);
                if (result != SystemResult.NoError)
                {
                    throw new TestScriptActionException(this, item, result.ToString());
                }
            }

            // This check comes after the post-loop command, so the command still goes out before a
            // timeout is reported.
            if (!reachedTarget)
            {
                throw new TestScriptActionException(this, item, "Failed to reach target range for channel value, cannot continue with test.");
            }
        }
    }

    /// <summary>
    /// Loads the values of one map from a binary data file into the ECU's table object and then
    /// sends that table to the ECU.
    /// </summary>
    [XmlType("sendTable")]
    public class SendTableAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }
        [XmlAttribute("source")]
        public string SourcePath { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            ECUTable table = this.getecutable(ecu, this.Key, item);
            if (table == null)
            {
                throw new TestAbortException("Map " + this.Key + "not found.");
            }

            try
            {
                // SourcePath is used as given if that file exists. Otherwise it is joined with the
                // script's SendTableSourcePath using a backslash. The joined path is not checked;
                // a failure to open it lands in the catch below.
                string fullPath = this.SourcePath;
                if (!System.IO.File.Exists(fullPath))
                {
                    fullPath = string.Format("{0}\\{1}", this.Script.SendTableSourcePath, this.SourcePath);
                }

                BinaryFile file = new BinaryFile(fullPath);
                // A false result is turned into an exception so that an unreadable file and a map
                // that is absent from the file both produce the same script error.
                if (!table.LoadFromBinaryFile(file))
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Any exception type is collapsed into one TestScriptActionException that carries
                // a fixed message.
                ex.GetType();
                throw new TestScriptActionException(this, item, "The source data-file path is not valid or the map is not part of the data-file.");
            }

            // Sending happens outside the try, so failures from SendTable propagate unchanged
            // instead of being reported as a bad data file.
            procedure.SendTable(ecu, table);
        }
    }

    /// <summary>
    /// Reads a whole binary data file and sends it to the ECU.
    /// </summary>
    [XmlType("sendDataFile")]
    public class SendDataFileAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string SourcePath { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            BinaryFile dataFile;
            try
            {
                // Uses the same path fallback as the table action, here joined with
                // SendDataFileSourcePath.
                string fullPath = this.SourcePath;
                if (!System.IO.File.Exists(fullPath))
                {
                    fullPath = string.Format("{0}\\{1}", this.Script.SendDataFileSourcePath, this.SourcePath);
                }

                dataFile = new BinaryFile(fullPath);
            }
            catch
            {
                // Any failure while constructing the BinaryFile becomes a single invalid-path
                // error.
                throw new TestScriptActionException(this, item, "The source data-file path is not valid.");
            }

            procedure.SendDataFile(ecu, dataFile);
        }
    }

    /// <summary>
    /// Opens a packed BOX container and checks that its stamp matches this project. It then reads
    /// the extracted data file and the Intel HEX code file and writes both to the ECU in the order
    /// chosen by DataFirst.
    /// </summary>
    [XmlType("sendBoxFile")]
    public class SendBoxFileAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string SourcePath { get; set; }
        [XmlAttribute("datafirst")]
        public bool DataFirst { get; set; }

        public SendBoxFileAction()
        {
            // DataFirst defaults to true. XmlSerializer runs this constructor before applying
            // attributes, so the default holds when the datafirst attribute is absent.
            this.DataFirst = true;
        }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            string fullPath = this.SourcePath;
            if (!System.IO.File.Exists(fullPath))
            {
                fullPath = string.Format("{0}\\{1}", this.Script.SendBoxFileSourcePath, this.SourcePath);
            }

            // The as cast yields null both when Open returns null and when the container is some
            // other PackedFile type; both cases fail with the same message.
            EldaRix.Compression.BoxFile sourceBox = EldaRix.Compression.PackedFile.Open(fullPath, true) as EldaRix.Compression.BoxFile;
            if (sourceBox == null)
            {
                throw new TestScriptActionException(this, item, string.Format("Failed to open the specified BOX file {0}", this.SourcePath));
            }

            // The Variant comparison is an exact, case-sensitive string match.
            if (sourceBox.Stamp.Variant != "UAV")
            {
                throw new TestScriptActionException(this, item, "The BOX file is not compatible with this software. It has been created for another project.");
            }

            // Now obtain the device handle
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // Build up the actual data from BOX file members
            EldaRix.Data.BinaryFile dataFile;
            EldaRix.TextFile.IntelHex.IntelHexDocument hexDoc;
            try
            {
                // Both members are read from the paths the BOX file extracted them to, not from
                // SourcePath.
                dataFile = new EldaRix.Data.BinaryFile(sourceBox.DataExtractedPath);
                hexDoc = new EldaRix.TextFile.IntelHex.IntelHexDocument();
                // A non-NoError import result is turned into an exception so that it shares the
                // catch block and message with file access errors.
                if (hexDoc.Import(sourceBox.CodeExtractedPath, null) != SystemResult.NoError)
                {
                    throw new Exception();
                }
            }
            catch
            {
                throw new TestScriptActionException(this, item, "The data-file or ECU software file could not be accessed/read/decoded.");
            }

            // In the data-first order the steps are: data file, 3000 pause, erase, 2000 pause,
            // code, 2000 pause. The other branch erases and writes code first, then sends the data
            // file and finishes with the 3000 pause.
            if (this.DataFirst)
            {
                procedure.SendDataFile(ecu, dataFile);
                procedure.WaitForTime("Preparing to erase code.", 3000, 250);
                procedure.EraseCode(ecu);
                procedure.WaitForTime("Preparing to send code.", 2000, 250);
                procedure.SendCode(ecu, hexDoc);
                procedure.WaitForTime("Terminating code write.", 2000, 250);
            }
            else
            {
                procedure.EraseCode(ecu);
                procedure.WaitForTime("Preparing to send code.", 2000, 250);
                procedure.SendCode(ecu, hexDoc);
                procedure.WaitForTime("Terminating code write.", 2000, 250);
                procedure.SendDataFile(ecu, dataFile);
                procedure.WaitForTime("Terminating data write.", 3000, 250);
            }
        }
    }

    /// <summary>
    /// Erases the ECU code area and programs it from an Intel HEX file.
    /// </summary>
    [XmlType("sendCode")]
    public class SendCodeAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string SourcePath { get; set; }

        public SendCodeAction()
        { }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The path is resolved before the device lookup, using SendCodeFileSourcePath as the
            // fallback directory. An unusable path only fails later, at import.
            string fullPath = this.SourcePath;
            if (!System.IO.File.Exists(fullPath))
            {
                fullPath = string.Format("{0}\\{1}", this.Script.SendCodeFileSourcePath, this.SourcePath);
            }

            // First obtain the device handle
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // Load the ECU software file
            EldaRix.TextFile.IntelHex.IntelHexDocument hexDoc;
            try
            {
                hexDoc = new EldaRix.TextFile.IntelHex.IntelHexDocument();
                if (hexDoc.Import(fullPath, null) != SystemResult.NoError)
                {
                    throw new Exception();
                }
            }
            catch
            {
                throw new TestScriptActionException(this, item, "The ECU software file could not be accessed/read/decoded.");
            }

            // The same erase, pause, write and pause sequence is used by the BOX action, so timing
            // changes should be kept consistent between the two.
            procedure.EraseCode(ecu);
            procedure.WaitForTime("Preparing to send code.", 2000, 250);
            procedure.SendCode(ecu, hexDoc);
            procedure.WaitForTime("Terminating code write.", 2000, 250);
        }
    }

    /// <summary>
    /// Builds a two-dimensional block of cell strings from the XML rows and writes it into an ECU
    /// map starting at its origin. CellFormat controls how the strings are parsed. The updated
    /// table is then sent to the ECU.
    /// </summary>
    [XmlType("sendTableValues")]
    public class SendTableValuesAction : TestScriptAction
    {
        /// <summary>
        /// One XML row of cell strings. Every row must have the same number of columns.
        /// </summary>
        public class Row
        {
            [XmlArray("columns")]
            [XmlArrayItem("value")]
            public SerializableLinkedList<string> Columns;
        }

        [XmlAttribute("key")]
        public string Key { get; set; }
        [XmlAttribute("format")]
        public DataStringFormat CellFormat { get; set; }

        [XmlArray("rows")]
        [XmlArrayItem("row")]
        public SerializableLinkedList<Row> Rows;

        /// <summary>
        /// Returns the first row's column count when all rows agree, -1 as soon as one row differs,
        /// and 0 when there are no rows. For example, rows of 3, 3 and 2 columns return -1. A null
        /// Rows or Columns list throws, which Execute catches and reports as invalid values.
        /// </summary>
        protected int getnumberofcolumns()
        {
            int columns = 0;
            for (System.Collections.Generic.LinkedListNode<Row> rowNode = this.Rows.First; rowNode != null; rowNode = rowNode.Next)
            {
                if (rowNode == this.Rows.First)
                {
                    columns = rowNode.Value.Columns.Count;
                }
                else if (rowNode.Value.Columns.Count != columns)
                {
                    return -1;
                }
            }
            return columns;
        }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            ECUTable table = this.getecutable(ecu, this.Key, item);
            if (table == null)
            {
                throw new TestAbortException("Map " + this.Key + " not found.");
            }

            try
            {
                // A value below 1 rejects both mismatched rows (-1) and an empty row list (0)
                // before any array is built.
                int dimensions = this.getnumberofcolumns();
                if (dimensions < 1)
                {
                    throw new Exception();
                }

                // The array is indexed [column, row]. Two rows of three values give string[3, 2],
                // and the third value of the second row lands in stringValues[2, 1].
                string[,] stringValues = new string[dimensions, this.Rows.Count];
                System.Collections.Generic.LinkedListNode<Row> rowNode = this.Rows.First;
                for (int row = 0; row < this.Rows.Count; row++)
                {
                    // Walking the linked lists in step is safe here because getnumberofcolumns has
                    // already confirmed that every row holds exactly dimensions values.
                    System.Collections.Generic.LinkedListNode<string> colNode = rowNode.Value.Columns.First;
                    for (int col = 0; col < dimensions; col++)
                    {
                        stringValues[col, row] = colNode.Value;
                        colNode = colNode.Next;
                    }
                    rowNode = rowNode.Next;
                }

                bool updated;
                // Values are written starting at cell (0, 0). The updated flag is not consulted;
                // only the success result matters.
                if (!table.SetValues(0, 0, stringValues, this.CellFormat, out updated))
                {
                    throw new Exception();
                }

            }
            catch (Exception ex)
            {
                ex.GetType();
                throw new TestScriptActionException(this, item, "The map definition or source values are not valid.");
            }

            procedure.SendTable(ecu, table);
        }
    }

    /// <summary>
    /// Writes a single value by treating it as a one-row, one-column table and reusing the
    /// table-values logic.
    /// </summary>
    [XmlType("sendValue")]
    public class SendValueAction : SendTableValuesAction
    {
        [XmlAttribute("value")]
        public string Value;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Any Rows read from XML are replaced on every execution, so only Value is ever sent.
            this.Rows = new SerializableLinkedList<Row>();
            Row valueRow = new Row();
            valueRow.Columns = new SerializableLinkedList<string>();
            valueRow.Columns.AddLast(this.Value);

            this.Rows.AddLast(valueRow);
            base.Execute(procedure, item, context);
        }
    }

    /// <summary>
    /// Unlocks the ECU's protected memory and registers a matching lock as cleanup.
    /// </summary>
    [XmlType("unlockProtectedMemory")]
    public class UnlockProtectedMemoryAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            SystemResult result = ecu.System.UnlockProtectedData();
            // The first call's result is overwritten, so only the second call's result decides
            // success.
            result = ecu.System.UnlockProtectedData();

            if (result != SystemResult.NoError)
            {
                throw new TestScriptActionException(this, item, string.Format("Failed to unlock protected memory with result {0}", result.ToString()));
            }

            // This is reached only after a successful unlock, so cleanup is never registered for a
            // failed one.
            this.ManageCleanup(procedure, item);
        }

        [XmlIgnore]
        public override bool ShouldCleanup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The cleanup is a lock action aimed at the same Device key.
        /// </summary>
        public override TestScriptAction GetCleanupAction(TestProcedure procedure, TestItem item)
        {
            return new LockProtectedMemoryAction { Device = this.Device };
        }

        public override bool MatchesForCleanup(TestScriptAction other)
        {
            // If one unlock succeeded, it doesn't matter how many unlocks, they all need to lock later
            return false;
        }
    }

    /// <summary>
    /// Restores protected memory privileges on the ECU. It also serves as the cleanup action
    /// created by the unlock action.
    /// </summary>
    [XmlType("lockProtectedMemory")]
    public class LockProtectedMemoryAction : TestScriptAction
    {
        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestECUSystem ecu = this.getdevicekeyasECU(procedure, item);
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            SystemResult result = ecu.System.LockProtectedData();
            // As with unlocking, only the result of the second call is checked.
            result = ecu.System.LockProtectedData();
            if (result != SystemResult.NoError)
            {
                throw new TestScriptActionException(this, item, string.Format("Failed to reset protected memory privileges with result {0}", result.ToString()));
            }

            this.ManageCleanup(procedure, item);
        }

        /// <summary>
        /// Two lock actions match when their Device strings are equal. String == compares values,
        /// so separately created actions for the same device still match.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            if (!(other is LockProtectedMemoryAction))
            {
                return false;
            }

            LockProtectedMemoryAction cleanupOther = other as LockProtectedMemoryAction;
            if (cleanupOther.Device == this.Device)
            {
                return true;
            }

            return false;
        }
    }


    /// <summary>
    /// Copies the configured values into the simulator's low-rate message and sets whether that
    /// message is sent.
    /// </summary>
    [XmlType("setAceLinkLowRateMessage")]
    public class SetAceLinkLowRateMessageAction : TestScriptAction
    {
        [XmlAttribute("send")]
        public bool Send;
        [XmlAttribute("powersetting")]
        public ObmenixPowerSettingMode PowerSetting;
        [XmlAttribute("baro")]
        public double BaroPressure;
        [XmlAttribute("serialnum")]
        public double SerialNumber;
        [XmlAttribute("tailnum")]
        public ushort TailNumber;
        [XmlAttribute("airtemp")]
        public double AirTemperature;
        [XmlAttribute("gpsweek")]
        public ushort GPSWeek;
        [XmlAttribute("gpstimeofweek")]
        public double GPSTimeOfWeek;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDalreTorSimulator device = this.getdevicekeyedtesthardware<TestDalreTorSimulator>(procedure, item);

            device.Simulator.SendLowRateMessage = this.Send;
            device.Simulator.LowRateMessage.PowerSettingMode = this.PowerSetting;
            // The double attributes are narrowed to float. Integers stay exact only up to
            // 16,777,216, so, for example, a serial number of 16,777,217 is stored as 16,777,216.
            device.Simulator.LowRateMessage.BaroPressure = (float)this.BaroPressure;
            device.Simulator.LowRateMessage.SerialNumber = (float)this.SerialNumber;
            device.Simulator.LowRateMessage.AirVehicleTailNumber = this.TailNumber;
            device.Simulator.LowRateMessage.AirTemperature = (float)this.AirTemperature;
            device.Simulator.LowRateMessage.GPSWeek = this.GPSWeek;
            device.Simulator.LowRateMessage.GPSTimeOfWeek = (float)this.GPSTimeOfWeek;
        }
    }

    /// <summary>
    /// Copies throttle and bus voltage values into the simulator's high-rate message and sets
    /// whether that message is sent. The doubles are narrowed to float.
    /// </summary>
    [XmlType("setAceLinkHighRateMessage")]
    public class SetAceLinkHighRateMessageAction : TestScriptAction
    {
        [XmlAttribute("send")]
        public bool Send;
        [XmlAttribute("throttlecommand")]
        public double ThrottleCommand;
        [XmlAttribute("throttlereport")]
        public double ThrottleReport;
        [XmlAttribute("busvoltage")]
        public double BusVoltage;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDalreTorSimulator device = this.getdevicekeyedtesthardware<TestDalreTorSimulator>(procedure, item);

            device.Simulator.SendHighRateMessage = this.Send;
            device.Simulator.HighRateMessage.ThrottleCommand = (float)this.ThrottleCommand;
            device.Simulator.HighRateMessage.ThrottleReport = (float)this.ThrottleReport;
            device.Simulator.HighRateMessage.BusVoltage = (float)this.BusVoltage;
        }
    }

    /// <summary>
    /// Sets the ignition-check and engine-kill modes in the simulator's non-periodic message.
    /// </summary>
    [XmlType("setAceLinkAsynchronousRateMessage")]
    public class SetAceLinkAsynchronousMessageAction : TestScriptAction
    {
        [XmlAttribute("ignitioncheckmode")]
        public ObmenixIgnitionCheckMode IgnitionCheckMode;
        [XmlAttribute("enginekillmode")]
        public ObmenixEngineKillMode EngineKillMode;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDalreTorSimulator device = this.getdevicekeyedtesthardware<TestDalreTorSimulator>(procedure, item);

            device.Simulator.NonPeriodMessage.IgnitionCheckMode = this.IgnitionCheckMode;
            device.Simulator.NonPeriodMessage.EngineKillMode = this.EngineKillMode;
        }
    }

    /// <summary>
    /// Reads one variable from the simulator's incoming message and records it on the test item as
    /// the actual result.
    /// </summary>
    [XmlType("getAceLinkIncomingMessageValue")]
    public class GetAceLinkIncomingMessageValueAction : TestScriptAction
    {
        [XmlAttribute("variable")]
        public ObmenixIncomingMessageVariable Variable;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDalreTorSimulator device = this.getdevicekeyedtesthardware<TestDalreTorSimulator>(procedure, item);

            double realValue;
            long intValue;
            string stringValue;
            // The variable is returned at once as a real, an integer and a string, and all three
            // forms are stored so the item can compare in whichever format it uses.
            device.Simulator.IncomingMessage.GetVariableValue(this.Variable, out realValue, out intValue, out stringValue);

            // Marks the result as taken during initialization only when the action runs in the
            // Init context.
            item.OnInitialization = (context == TestScriptActionContext.Init);
            item.SetActualResultAllFormats(realValue, intValue, stringValue);
        }
    }

    /// <summary>
    /// Starts the link simulator with the chosen protocol and registers a stop action as cleanup.
    /// </summary>
    [XmlType("startAceLinkSimulator")]
    public class StartAceLinkSimulatorAction : TestScriptAction
    {
        [XmlAttribute("protocol")]
        public DalreTorProtocol Protocol;

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDalreTorSimulator device = this.getdevicekeyedtesthardware<TestDalreTorSimulator>(procedure, item);
            
            // A false start result aborts the action before ManageCleanup, so no stop is
            // registered for a simulator that failed to start.
            if (!device.Simulator.Start(this.Protocol))
            {
                throw new TestScriptActionException(this, item, "Could not start the Ace-Link simulator. Wrong port?");
            }

            this.ManageCleanup(procedure, item);
        }

        [XmlIgnore]
        public override bool ShouldCleanup
        {
            get
            {
                return true;
            }
        }

        public override TestScriptAction GetCleanupAction(TestProcedure procedure, TestItem item)
        {
            // The cleanup stops the simulator for the same Device key.
            return new StopAceLinkSimulatorAction { Device = this.Device };
        }

        /// <summary>
        /// Returning false means no other action is ever treated as matching this one for cleanup.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            return false;
        }
    }
}
