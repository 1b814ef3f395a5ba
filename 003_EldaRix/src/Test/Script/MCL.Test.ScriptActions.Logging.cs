/*
 * Loads logged data from an ECU: a raw logger file over fast CAN, SD-card session spans and their
 * count, the most recent or all sessions, and a logger channel/condition setup written to the ECU.
 * Each action resolves its ECU with getdevicekeyasECU and throws when it is missing. The actions
 * rely on call order. loadECULoggedRawFileFastCAN needs an attached logger, and
 * getSDLoggerSessionCount needs SDLogSpans filled by an earlier loadSDLoggerUsageData. The session
 * download actions choose the SD-card path or the fast-CAN path by whether iecu.Logger is null.
 * The session download and setup actions stop logging and pause before touching logger memory.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using EldaRix.IO;
using EldaRix.Collections;
using EldaRix.Data;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("loadECULoggedRawFileFastCAN")]
    public class LoadECULoggedRawFileFastCANAction : TestScriptAction
    {
        #region Xml URL
        [XmlAttribute("speed")]
        public string varSpeed { get; set; }
		
		public CANBaudRate Speed { get { return GetEnum<CANBaudRate>(varSpeed); } }
        #endregion

        public LoadECULoggedRawFileFastCANAction()
        {
            // The default speed applies when the script gives no speed attribute; a value read
            // from XML replaces it after construction.
            this.varSpeed = "At1000kbps";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var iecu = getdevicekeyasECU();
            if (iecu == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }
            else if (iecu.Logger == null)
            {
                throw new TestScriptActionException(this, Context, "No logger attached, you must call attachECUDataLogger first.");
            }

            // The output file name is fixed, not derived from the item or the run time as in the
            // session download path.
            var uploadPath = Context.Folders.MakeLogFileOutputPath("999LoggerTest.raw");

            Context.Procedure.LoadLoggedRawFileOverFastCAN(iecu, this.Speed, uploadPath);
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("loadSDLoggerUsageData")]
    public class LoadSDLoggerUsageDataAction : TestScriptAction
    {
        #region Xml URLs		
        [XmlAttribute("loadall")]
        public string varLoadAll { get; set; }
        public bool LoadAll { get { return GetBool(varLoadAll); } }
        #endregion ;

        public LoadSDLoggerUsageDataAction()
        {
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var iecu = getdevicekeyasECU();
            if (iecu == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // The second argument is the inverse of loadall: loadall="true" passes false. Start is
            // followed straight away by Complete, so the spans are loaded before this step
            // returns.
            Context.Procedure.StartLoadSDCardLoggerSpans(iecu, this.LoadAll ? false : true);
            Context.Procedure.CompleteLoadSDCardLoggerSpans();
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("getSDLoggerSessionCount")]
    public class GetSDLoggerSessionCountAction : TestScriptAction
    {
        public GetSDLoggerSessionCountAction()
        {
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var iecu = getdevicekeyasECU();
            if (iecu == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }
            // A null SDLogSpans means usage data has not been loaded on this ECU, which is
            // different from an empty list of sessions.
            if (iecu.SDLogSpans == null)
            {
                throw new TestScriptActionException(this, Context, "Requires a successful call to loadSDLoggerUsageData before executing this action.");
            }

            // The result is the number of spans, so it can be 0.
            this.SetResult(iecu.SDLogSpans.Count);
        }
    }
}

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Holds the attributes and download logic shared by the two session download actions.
    /// Subclasses override the one-argument Execute and pass false for the most recent session or
    /// true for all sessions.
    /// </summary>
    public abstract class LoadLoggerSessionDataBaseAction : TestScriptAction
    {
        #region Xml URL
        [XmlAttribute("speed")]
        public string varSpeed { get; set; }
		
		public CANBaudRate Speed { get { return GetEnum<CANBaudRate>(varSpeed); } }
        [XmlAttribute("interreadtime")]
        public string varInterreadTimeout { get; set; }
        /// <summary>
        /// A missing or empty attribute gives null. Because the constructor defaults it to "0", an
        /// omitted attribute yields 0, and only interreadtime="" yields null.
        /// </summary>
        public int? InterreadTimeout { get { return string.IsNullOrEmpty(varInterreadTimeout) ? (int?)null : GetDec32(varInterreadTimeout); } }
        [XmlAttribute("readtimeout")]
        public string varReadTimeout { get; set; }
        public UInt32 ReadTimeout { get { return GetDecU32(varReadTimeout); } }
        [XmlAttribute("debug")]
        public string varDebug { get; set; }
        public bool Debug { get { return GetBool(varDebug); } }
        #endregion

        public LoadLoggerSessionDataBaseAction()
        {
            this.varSpeed = "At250kbps";
            this.varInterreadTimeout = "0";
            // Defaults: 250 kbps, an inter-read time of 0 and a read timeout of 2500; attributes
            // present in the script replace them.
            this.varReadTimeout = "2500";
        }

        public virtual void Execute(TestContext context, bool loadAllData)
        {
            // This calls TestScriptAction's one-argument Execute directly, because this class does
            // not override it. It therefore does not loop back into a subclass override.
            base.Execute(context);

            var iecu = this.getdevicekeyasECU();
            if (iecu == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // If the first StopLogging fails it is retried once after one second, and the second
            // result is ignored. The one-second pause afterwards happens in both cases.
            if (iecu.System.StopLogging() != SystemResult.Success)
            {
                Thread.Sleep(1000);
                iecu.System.StopLogging();
            }
            Thread.Sleep(1000);

            // With no logger attached the data comes from the SD card. Spans are loaded first,
            // then session index 0 is read into the log output folder.
            if (iecu.Logger == null)
            {
                // The flag is inverted here as well: loading all data passes false.
                Context.Procedure.StartLoadSDCardLoggerSpans(iecu, loadAllData ? false : true);
                Context.Procedure.CompleteLoadSDCardLoggerSpans();

                if (iecu.SDLogSpans == null)
                {
                    throw new TestScriptActionException(this, Context, "Failed to load usage data for the most recent session of data.");
                }
                // This path needs at least one span, because span index 0, the most recent
                // session, is then loaded as the session to read.
                if (iecu.SDLogSpans.Count < 1)
                {
                    throw new TestScriptActionException(this, Context, "No data was logged (no recent session).");
                }

                Context.Procedure.StartLoadSDCardLoggerData(iecu, 0, Context.Folders.MakeLogFileOutputFolder());
                Context.Procedure.CompleteLoadSDCardData();
            }
            else
            {
                // With a logger attached, memory usage is read first and the data is pulled over
                // fast CAN.
                Context.Procedure.LoadLoggerMemoryUsage(iecu);

                var s1 = this.Context.Procedure.InitialRunTime.ToString("yyyyMMdd_HHmmss");
                // The base name joins the item key and the procedure's initial run time, giving
                // Key_yyyyMMdd_HHmmss.raw. Context.Item is dereferenced without a check, so this
                // path needs a current item.
                var s2 = string.Format("{0}_{1}", this.Context.Item.Key, s1);
                var outputFolder = Context.Folders.GetFolder(TestFileType.LogFileOutput);
                var finalDestinationPath = System.IO.Path.Combine(outputFolder, string.Format("{0}.raw", s2));
                // The debug path stays null unless debug is true, in which case a fixed file in
                // the log output folder is used.
                var debugDestinationPath = null as string;
                if (this.Debug)
                {
                    debugDestinationPath = Context.Folders.GetPath(TestFileType.LogFileOutput, "debugLoggedUpload.txt");
                }

                // Let the CAN bus quiet down a moment before trying to reset the bus speed.
                Thread.Sleep(250);

                Context.Procedure.LoadLoggedDataOverFastCAN(iecu, loadAllData ? false : true, this.Speed,
                    finalDestinationPath, outputFolder, s2, this.InterreadTimeout, this.ReadTimeout, debugDestinationPath);
            }

            // The step is marked done after either path; failures surface only as exceptions from
            // the calls above.
            SetAsDone();
        }
    }

    [XmlType("loadLoggerMostRecentSessionData")]
    public class LoadLoggerMostRecentSessionDataAction : LoadLoggerSessionDataBaseAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context, false);
        }
    }

    [XmlType("loadLoggerAllSessionData")]
    public class LoadLoggerAllSessionDataAction : LoadLoggerSessionDataBaseAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context, true);
        }
    }

    /// <summary>
    /// Copies the logger channel and condition tables from a data file into the ECU. The tables'
    /// addresses are taken from two named maps in the ECU template.
    /// </summary>
    [XmlType("sendLoggerSetup")]
    public class SendLoggerSetupAction : TestScriptAction
    {
        #region Xml URLs		
        [XmlAttribute("source")]
        public string varSource { get; set; }
        public string Source { get { return GetString(varSource); } }
        #endregion ;

        public SendLoggerSetupAction()
        {
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var iecu = getdevicekeyasECU();
            if (iecu == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            var ichannelableMap = getecutable(iecu, "1D_LINEARLOG_CHANNELPARAMETER_1");
            var iconditionableMap = getecutable(iecu, "1D_LINEARLOG_CONDITIONPARAMETER_1");

            // Both maps must exist, because their addresses locate the tables both in the file and
            // on the ECU.
            if (ichannelableMap == null || iconditionableMap == null)
            {
                throw new TestScriptActionException(this, Context, "Cannot identify the base address of channel/condition tables for logger.");
            }

            BinaryFile idataFile = null;
            var ipath = string.Empty;
            // Any exception from resolving the path or opening the file becomes one script error
            // with a fixed message; the original exception is not kept.
            try
            {
                ipath = Context.Folders.GetPath(TestFileType.DataFileSource, this.Source);
                idataFile = new BinaryFile(ipath);
            }
            catch
            {
                throw new TestScriptActionException(this, Context, "The source data-file path is not valid.");
            }

            var iblob1 = new Blob();
            // The channel table is 0x100 (256) bytes and the condition table 0x60 (96) bytes. Each
            // address range starts at its map's address with the same size as its blob, so the
            // blob and the range line up.
            iblob1.Create((byte)DataClass.Chipfile, 0x100, false);
            var irange1 = new IO.AddressRange();
            irange1.FromStartAndSize(DataClass.Chipfile, 0, ichannelableMap.Definition.DataItem.Address, 0x100, false);

            var iblob2 = new Blob();
            iblob2.Create((byte)DataClass.Chipfile, 0x60, false);
            var irange2 = new IO.AddressRange();
            irange2.FromStartAndSize(DataClass.Chipfile, 0, iconditionableMap.Definition.DataItem.Address, 0x60, false);

            // The blobs are filled from the file at the same addresses they will be written to on
            // the ECU.
            idataFile.LoadBlob(iblob1, ichannelableMap.Definition.DataItem.Address);
            idataFile.LoadBlob(iblob2, iconditionableMap.Definition.DataItem.Address);

            // Logging is stopped before sending, with the same single retry and one-second pause
            // as the session download.
            if (iecu.System.StopLogging() != SystemResult.Success)
            {
                Thread.Sleep(1000);
                iecu.System.StopLogging();
            }
            Thread.Sleep(1000);

            // The channel table is sent before the condition table.
            Context.Procedure.SendBlob(iecu, iblob1, irange1);
            Context.Procedure.SendBlob(iecu, iblob2, irange2);
        }
    }
}
