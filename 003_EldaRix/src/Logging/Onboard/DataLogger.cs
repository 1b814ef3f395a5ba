/*
 * Abstract base for reading an onboard data logger's memory image. It turns that memory's sectors
 * into per-session CSV files or a recorded data set. Create fills the logger's limits and a raw
 * byte buffer, either from an ECU or from a saved raw file. Subclasses then fill Sectors, whose
 * sectors read their frames from RawDataFile.Data on demand. Every export first sorts the sectors
 * by session and sector index. It then starts a new file or timeline whenever the session index
 * changes. CSV output is split into numbered parts when row limits or suspend/resume markers
 * require it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.Data;
using EldaRix.Logging.Onboard;
using EldaRix.Profiles;


namespace EldaRix.Logging.Onboard
{
    /// <summary>
    /// Shared state is the Sectors list, RawDataFile and the identity fields. Reset clears them,
    /// and both Create overloads call Reset first, so a failed Create still leaves the object
    /// reset. Reset leaves Template and Profile untouched.
    /// </summary>
    public abstract class DataLogger
    {
        public abstract DataLoggerType LoggerType { get; }

        /// <summary>
        /// Filled by subclasses. KeepOnlyLastSession and DiscardEmptySectors prune it in place, and
        /// the export methods read it unless given their own sector list.
        /// </summary>
        public LinkedList<DataLoggerSector> Sectors { get; protected set; }

        public uint MaximumChannels { get; protected set; }

        public uint MaximumConditions { get; protected set; }

        /// <summary>
        /// Read-only view of m_timebase; Reset sets it to 1 and subclasses may change the field.
        /// </summary>
        public ushort Timebase
        {
            get
            {
                return m_timebase;
            }
        }

        public abstract int TotalSectors { get;  }

        public abstract int SectorSizeInBytes { get; }

        public abstract int SectorUsageUploadSize { get; }

        public abstract int SectorHeaderSizeInBytes { get; }

        public BinaryFile RawDataFile { get; protected set; }

        /// <summary>
        /// Derived from CapacityInKb on each read, for example 512 gives 524288 bytes.
        /// LoadDataFromRawFile requires an exact match with this size.
        /// </summary>
        public uint CapacityInBytes { get { return CapacityInKb * 1024; } }

        public EC3.Ec3Document Template { get; protected set; }

        public UserProfile Profile;

        protected ECUSystem ECU;
        protected DataLoggerChannelRecord[] TemplateChannels;
        protected DataLoggerConditionRecord[] TemplateConditions;

        protected string Id;
        protected string SerialNumber;
        protected string BillOfMaterialsNumber;
        /// <summary>
        /// Create(ECUSystem) stores the ECU's reported total here, while Create(string) stores the
        /// file length divided by 1024, rounding down.
        /// </summary>
        protected uint CapacityInKb;
        protected uint CurrentAddressPointer;
        protected ushort m_timebase;
        protected byte Parameter1;
        protected byte Parameter2;
        protected int MinimumChannelIntervalCode;
        protected int MaximumChannelIntervalCode;
        protected byte LastStatusCode;
        protected uint LastBytesUsed;

        public string ExtraCSVHeaderPostfixString;

        /// <summary>
        /// A data row whose text equals this string marks a suspend/resume point; outputcsvsession
        /// compares each row against it to decide where NewFile mode splits a file.
        /// </summary>
        public const string SuspendResumeMarker = "SUSPEND/RESUME";

        public abstract DataLoggerStatus GetGeneralStatusFromCode(byte code);

        /// <summary>
        /// Sector usage, header and data loading are left to subclasses as Setup/Get method pairs;
        /// none of them is called from this class.
        /// </summary>
        public abstract void SetupLoadSectorUsage();

        public abstract LinkedList<ushort> GetLoadedSectorUsage();

        public abstract void SetupLoadSectorHeaders(LinkedList<ushort> indexlist);

        public abstract bool GetLoadedSectorHeaders(Ec3Document template);

        public abstract void SetupLoadSectorData(bool wholesector);

        public abstract bool GetLoadedSectorData(bool wholesector);

        /// <summary>
        /// Returns null for any status value not listed in the switch.
        /// </summary>
        public static string GetDefaultMessageForStatus(DataLoggerStatus status)
        {
            switch (status)
            {
                case DataLoggerStatus.None:
                    return "Cannot Determine Status ... Please Wait";
                case DataLoggerStatus.Initializing:
                    return "Logger Initializing ... Please Wait";
                case DataLoggerStatus.Error:
                    return "Error! Upload Data and/or Erase to Recover";
                case DataLoggerStatus.Empty:
                    return "Logger Waiting for Setup";
                case DataLoggerStatus.Idle:
                    return "Not Logging";
                case DataLoggerStatus.Erasing:
                    return "Erasing Memory ... Please Wait";
                case DataLoggerStatus.StartingLogging:
                    return "Waiting for Start Conditions";
                case DataLoggerStatus.Logging:
                    return "Logging Data";
                case DataLoggerStatus.Suspended:
                    return "Logging Suspended Due to User Conditions";
                case DataLoggerStatus.StoppingLogging:
                    return "Completing Logging ... Please Wait";
            }
            return null;
        }

        /// <summary>
        /// The text value is the same for every status; only the background varies, with groups of
        /// statuses sharing one value and unlisted values falling to the default.
        /// </summary>
        public static void GetDefaultColoursForStatusMessage(DataLoggerStatus status, out uint background, out uint text)
        {
            text = 0xff000000;
            switch (status)
            {
                case DataLoggerStatus.None:
                case DataLoggerStatus.Initializing:
                case DataLoggerStatus.Empty:
                case DataLoggerStatus.Idle:
                    background = 0x00000000;
                    break;
                case DataLoggerStatus.Error:
                    background = 0xffff0000;
                    break;
                case DataLoggerStatus.Erasing:
                    background = 0xff00ffff;
                    break;
                case DataLoggerStatus.StartingLogging:
                case DataLoggerStatus.Logging:
                    background = 0xff00ff00;
                    break;
                case DataLoggerStatus.Suspended:
                case DataLoggerStatus.StoppingLogging:
                    background = 0xffffff00;
                    break;
                default:
                    background = 0x00000000;
                    break;
            }
        }

        public virtual void Reset()
        {
            ECU = null;
            Sectors = new LinkedList<DataLoggerSector>();
            TemplateChannels = null;
            TemplateConditions = null;
            Id = null;
            SerialNumber = null;
            BillOfMaterialsNumber = null;
            CapacityInKb = 0;
            MaximumChannels = 0;
            MaximumConditions = 0;
            m_timebase = 1;
            Parameter1 = Parameter2 = 0x00;
            MinimumChannelIntervalCode = 0;
            // 65535 is the upper limit of the interval code range after a reset, paired with a
            // minimum of 0.
            MaximumChannelIntervalCode = 65535;
            LastBytesUsed = 0x00;
            LastStatusCode = 0x00;
            CurrentAddressPointer = 0;
            RawDataFile = null;

            ExtraCSVHeaderPostfixString = null;
        }

        /// <summary>
        /// Reset runs before the null check, so calling with null still wipes any previous state
        /// and returns false.
        /// </summary>
        public virtual bool Create(ECUSystem ecu)
        {
            Reset();
            if (ecu == null)
            {
                return false;
            }
            ECU = ecu;
            uint totalbytes;
            byte param1, param2;
            byte id1, id2, conditions;
            ushort timerdivisor;
            // Any result other than Success aborts; at that point ECU is already assigned but the
            // capacity and limits remain at their reset values.
            if (ecu.GetDataLoggerProperties(out id1, out totalbytes, out id2, out conditions, out param1, out param2, out timerdivisor) != SystemResult.Success)
            {
                return false;
            }
            ECU.GetIdentifier(out Id);
            ECU.GetSerialNumber(out SerialNumber);
            CapacityInKb = totalbytes;
            MaximumChannels = id2;
            MaximumConditions = conditions;
            Parameter1 = param1;
            Parameter2 = param2;
            // The buffer is sized from the reported capacity, so later raw-file loads must match
            // this exact size.
            RawDataFile = new BinaryFile(CapacityInBytes);
            return true;
        }

        /// <summary>
        /// Builds a logger from a saved raw image instead of an ECU; pathname must be non-empty,
        /// template non-null and channels at least 1.
        /// </summary>
        public bool Create(string pathname, EC3.Ec3Document template, uint channels, uint conditions)
        {
            Reset();
            if (String.IsNullOrEmpty(pathname) || template == null || channels < 1)
            {
                return false;
            }
            Template = template;
            try
            {
                RawDataFile = new BinaryFile(pathname);
                // An empty file is thrown into the catch below so it fails the same way as a file
                // that cannot be opened, returning false with Template already set.
                if (RawDataFile.Length == 0)
                {
                    throw new Exception();
                }
            }
            catch
            {
                return false;
            }
            // Integer division: a 1500-byte file gives CapacityInKb 1, so CapacityInBytes would
            // then report 1024.
            CapacityInKb = RawDataFile.Length / 1024;
            MaximumChannels = channels;
            MaximumConditions = conditions;
            return true;
        }

        // Functions

        public virtual bool SynchronizeWithTemplate(Ec3Document template)
        {
            // Combined with &= so every channel, condition and sector is still synchronized after
            // an earlier one fails; the result is true only if all succeed.
            bool result = true;
            if (template == null)
            {
                return false;
            }
            Template = template;
            if (TemplateChannels != null)
            {
                foreach (DataLoggerChannelRecord channel in TemplateChannels)
                {
                    result &= channel.SynchronizeWithTemplate(template);
                }
            }
            if (TemplateConditions != null)
            {
                foreach (DataLoggerConditionRecord condition in TemplateConditions)
                {
                    result &= condition.SynchronizeWithTemplate(template);
                }
            }
            LinkedListNode<DataLoggerSector> sectornode;
            for (sectornode = Sectors.First; sectornode != null; sectornode = sectornode.Next)
            {
                result &= sectornode.Value.SynchronizeWithTemplate(template);
            }
            return result;
        }

        /// <summary>
        /// First pass finds the highest SessionIndex, starting from 0; second pass removes every
        /// sector of any other session. Example: sessions 0,2,1,2 keep the two sectors of session
        /// 2. An empty list is left unchanged.
        /// </summary>
        public virtual void KeepOnlyLastSession()
        {
            LinkedListNode<DataLoggerSector> node = Sectors.First;
            LinkedListNode<DataLoggerSector> next;
            ushort SessionIndex = 0;
            while (node != null)
            {
                if (node.Value.SessionIndex > SessionIndex)
                {
                    SessionIndex = node.Value.SessionIndex;
                }
                node = node.Next;
            }
            node = Sectors.First;
            while (node != null)
            {
                // Next is captured before Remove, because a removed node is detached from the list
                // and can no longer lead to the rest of it.
                next = node.Next;
                if (node.Value.SessionIndex != SessionIndex)
                {
                    Sectors.Remove(node);
                }
                node = next;
            }
        }

        /// <summary>
        /// Same capture-then-remove walk as KeepOnlyLastSession, dropping each sector whose IsUsed
        /// is false.
        /// </summary>
        public virtual void DiscardEmptySectors()
        {
            {
                LinkedListNode<DataLoggerSector> node = Sectors.First;
                LinkedListNode<DataLoggerSector> next;
                while (node != null)
                {
                    next = node.Next;
                    if (!node.Value.IsUsed)
                    {
                        Sectors.Remove(node);
                    }
                    node = next;
                }
            }
        }

        public bool SaveRawDataFile(string path)
        {
            return RawDataFile.Write(path);
        }

        // -------------------------------------------------------------------------------------

        public bool CreateCSVReportFiles(string folder, string fileprefix, string extension, bool fragment,
                                         DataLoggerReportSuspendResumeMode suspendresumemode, RecordedTimebaseUnit timeunit, DataLoggerTimebase timebase,
                                         out LinkedList<string> outputfiles, DateTime timestamp)
        {
            return CreateCSVReportFiles(folder, fileprefix, extension, fragment, Sectors, suspendresumemode, timeunit, timebase, out outputfiles, timestamp);
        }

        /// <summary>
        /// Buffers one whole session's rows in memory, then hands them to outputcsvsession. Returns
        /// true only if every session's files were written; an empty sector list writes nothing and
        /// returns true.
        /// </summary>
        public bool CreateCSVReportFiles(string folder, string fileprefix, string extension, bool fragment, LinkedList<DataLoggerSector> inputsectors,
                                         DataLoggerReportSuspendResumeMode suspendresumemode, RecordedTimebaseUnit timeunit, DataLoggerTimebase timebase,
                                         out LinkedList<string> outputfiles, DateTime timestamp)
        {
            LinkedListNode<DataLoggerSector> sectornode;
            DataLoggerSector sector;
            uint baseoffset, offset;
            ushort thissession;
            LinkedList<string> session, data;
            LinkedList<DataLoggerSector> sectorsinorder = sortsectorsinsessionorder(inputsectors);
            outputfiles = new LinkedList<string>();
            bool result = true;
            
            session = new LinkedList<string>();
            data = new LinkedList<string>();

            baseoffset = 0;
            thissession = 0;

            for (sectornode = sectorsinorder.First; sectornode != null; sectornode = sectornode.Next) {
                sector = sectornode.Value;
                // A session boundary flushes the previous session's rows before starting a fresh
                // header and resetting the base offset to this sector's start.
                if (sectornode == sectorsinorder.First || thissession != sector.SessionIndex) {
                    if (data.Count > 0) {
                        result &= outputcsvsession(thissession, session, data, fragment, folder, fileprefix, extension, suspendresumemode, outputfiles);
                    }
                    session = new LinkedList<string>(); data = new LinkedList<string>();
                    session = sector.CreateCSVHeader(timeunit, this.Id, this.SerialNumber, timestamp, ExtraCSVHeaderPostfixString);
                    baseoffset = sector.StartOffsetFromPowerOn;
                    thissession = sector.SessionIndex;
                }
                // The base offset only ever drops to the lowest start offset seen so far in the
                // session, so sectors already written keep the larger value they were given.
                if (sector.StartOffsetFromPowerOn < baseoffset) {
                    baseoffset = sector.StartOffsetFromPowerOn;
                }
                offset = baseoffset;
                // With the ECU power-on timebase, times are left relative to power-on by passing 0
                // instead of the session's base offset.
                if (timebase == DataLoggerTimebase.ECUPowerOn) {
                    offset = 0;
                }
                sector.CreateCSVData(suspendresumemode, timeunit, offset, data);
                // The last sector flushes the final session, since no later session change would
                // trigger it.
                if (sectornode.Next == null && data.Count > 0) {
                    result &= outputcsvsession(thissession, session, data, fragment, folder, fileprefix, extension, suspendresumemode, outputfiles);
                }
            }
            return result;
        }

        public void WriteCSVReportFiles(string folder, string fileprefix, string extension, bool fragment,
                                        DataLoggerReportSuspendResumeMode markresume, bool zerosessionoffset, RecordedTimebaseUnit timeunit, DataLoggerTimebase timebase,
                                        out LinkedList<string> outputfiles)
        {
            WriteCSVReportFiles(folder, fileprefix, extension, fragment, Sectors, markresume, zerosessionoffset, timeunit, timebase, out outputfiles);
        }

        /// <summary>
        /// Streams rows straight to disk one sector at a time instead of buffering them like
        /// CreateCSVReportFiles. It starts a new file for each session and each change of channel
        /// setup, and splits a file into parts when WriteCSVData reports it full or hits a
        /// suspend/resume point. File names use thissession + 1, so session 0 becomes "Session 1".
        /// </summary>
        public void WriteCSVReportFiles(string folder, string fileprefix, string extension, bool fragment, LinkedList<DataLoggerSector> inputselectedsectors,
                                        DataLoggerReportSuspendResumeMode markresume, bool zerosessionoffset, RecordedTimebaseUnit timeunit, DataLoggerTimebase timebase,
                                        out LinkedList<string> outputfiles)
        {
            const int maxdataentries = 100000;
            LinkedListNode<DataLoggerSector> sectornode;
            LinkedListNode<DataLoggerFrame> reslotframenode;
            DataLoggerSector sector, prevsector;
            uint baseoffset, offset;
            int writecount, filenumber, partcount, processcount;
            ushort thissession;
            LinkedList<DataLoggerSector> sectorsinorder = sortsectorsinsessionorder(inputselectedsectors);
            outputfiles = new LinkedList<string>();

            bool newreslot;

            StreamWriter stream = null;

            baseoffset = 0;
            sectornode = sectorsinorder.First;
            thissession = 0;
            writecount = 0;
            sector = null;
            filenumber = 0;
            partcount = 0;
            processcount = 0;

            string thepathname = null;
            string newpathname = null;

            while (sectornode != null) {
                prevsector = sector;
                sector = sectornode.Value;

                newreslot = false;
                // The first sector in sorted order always opens a file, even when its session
                // index happens to equal the initial thissession of 0.
                if (sector == sectorsinorder.First.Value) {
                    newreslot = true;
                }
                // thissession holds SessionIndex plus filenumber. filenumber only grows, so after
                // a channel-setup change every later session's file number is shifted up by one.
                // Example: sessions 0,0,1 with a setup change at the second sector give files
                // Session 1, Session 2 and Session 3.
                if (thissession != sector.SessionIndex + filenumber) {
                    newreslot = true;
                }
				else if (prevsector != null && !prevsector.AreChannelSetupsEqual(sector))
				{
					newreslot = true;
					filenumber++;
				}
                
                if (newreslot) {
                    if (stream != null) {
                        stream.Close();
                        stream = null;
                        outputfiles.AddLast(newpathname);
                    }
                    baseoffset = sector.StartOffsetFromPowerOn;
                    thissession = (ushort)(sector.SessionIndex + filenumber);
                    partcount = 0;
                    thepathname = Path.Combine(folder, string.Format("{0}-Session {1}.{2}", fileprefix, thissession + 1, extension));
                    newpathname = thepathname;
                    // If a session file cannot be created, the whole loop stops; outputfiles keeps
                    // the files already closed.
                    try {
                        stream = new StreamWriter(newpathname, false, Encoding.Default);
                    }
                    catch {
                        stream = null;
                        break;
                    }
                    writecount = 0;
                    // writecount is reset for each new file and carried by ref across sectors, so
                    // it counts rows in the current file rather than in the sector.
                    sector.WriteCSVHeader(stream, ref writecount, timeunit, this.Id, this.SerialNumber);
                }
                if (sector.StartOffsetFromPowerOn < baseoffset) {
                    baseoffset = sector.StartOffsetFromPowerOn;
                }
                offset = baseoffset;
                if (timebase == DataLoggerTimebase.ECUPowerOn) {
                    offset = 0;
                }
                // Frames are cleared before and after reading, so only one sector's decoded frames
                // are held at a time.
                sector.ClearFrames();
                sector.ReadDataFromAllSectorData(this.RawDataFile.Data);
                reslotframenode = null;
                WriteCSVResult writeresult;
                do {
                    // The row limit is 65535 when fragmenting and 100000 otherwise.
                    // reslotframenode is returned non-null when writing stopped partway, and the
                    // next call resumes from that frame.
                    writeresult = sector.WriteCSVData(stream, ref writecount, fragment ? 65535 : maxdataentries, markresume, timeunit, offset, ref reslotframenode);
                    switch (writeresult) {
                        case WriteCSVResult.SuspendResume:
                        case WriteCSVResult.Full:
                            if (reslotframenode != null) {
                                if (stream != null) {
                                    stream.Close();
                                    stream = null;
                                }
                                // On the first split the file already written under the plain
                                // session name is renamed to Part 1. If the move fails it keeps
                                // its original name, and the next part is still numbered Part 2.
                                if (partcount == 0) {
                                    newpathname = Path.Combine(folder, string.Format("{0}-Session {1} Part 1.{2}", fileprefix, thissession + 1, extension));
                                    try {
                                        File.Move(thepathname, newpathname);
                                    }
                                    catch {
                                        newpathname = thepathname;
                                    }
                                }
                                outputfiles.AddLast(newpathname);
                                partcount++;
                                try {
                                    newpathname = Path.Combine(folder, string.Format("{0}-Session {1} Part {2}.{3}", fileprefix, thissession + 1, partcount + 1, extension));
                                    stream = new StreamWriter(newpathname, false, Encoding.Default);
                                }
                                catch {
                                    stream = null;
                                    // Failing to open a part file ends the whole export at once;
                                    // the out list holds only the files completed before it.
                                    return;
                                }
                                writecount = 0;
                                sector.WriteCSVHeader(stream, ref writecount, timeunit, this.Id, this.SerialNumber);
                            }
                            break;
                    }
                    // Any other result means the sector is fully written; Full or SuspendResume
                    // with a null resume node also ends the loop through the while condition.
                    if (writeresult != WriteCSVResult.SuspendResume && writeresult != WriteCSVResult.Full) {
                        break;
                    }
                } while (reslotframenode != null);

                sector.ClearFrames();

                System.Diagnostics.Debug.WriteLine(string.Format("Written sector {0:X04} with result {1} and {2} rows", sector.SectorAddress, writeresult, writecount));

                // The last sector closes and records the open file, which otherwise would only
                // happen when a later sector starts a new file.
                if (sectornode.Next == null) {
                    if (stream != null) {
                        stream.Close();
                        stream = null;
                        outputfiles.AddLast(newpathname);
                    }
                }

                sectornode = sectornode.Next;
                processcount++;
            }
        }

        /// <summary>
        /// Insertion sort into a new list by SessionIndex, then SectorIndex; the input list is not
        /// changed. Each sector goes before the first entry with a higher session, or the same
        /// session and a higher sector index. Equal keys therefore keep their input order. Example:
        /// (1,0),(0,3),(0,1) becomes (0,1),(0,3),(1,0).
        /// </summary>
        protected LinkedList<DataLoggerSector> sortsectorsinsessionorder(LinkedList<DataLoggerSector> inputsectors)
        {
            LinkedListNode<DataLoggerSector> sectornode, testnode;
            LinkedList<DataLoggerSector> sectorsinorder = new LinkedList<DataLoggerSector>();
            for (sectornode = inputsectors.First; sectornode != null; sectornode = sectornode.Next) {
                testnode = sectorsinorder.First;
                // Used only as a found flag; when it stays null the sector belongs after every
                // entry already placed.
                DataLoggerSector sector = null;
                while (testnode != null) {
                    if (sectornode.Value.SessionIndex < testnode.Value.SessionIndex) {
                        sector = testnode.Value;
                        break;
                    }
                    else if (sectornode.Value.SessionIndex == testnode.Value.SessionIndex && sectornode.Value.SectorIndex < testnode.Value.SectorIndex) {
                        sector = testnode.Value;
                        break;
                    }
                    testnode = testnode.Next;
                }
                if (sector == null) {
                    sectorsinorder.AddLast(sectornode.Value);
                }
                else {
                    sectorsinorder.AddBefore(testnode, sectornode.Value);
                }
            }
            return sectorsinorder;
        }

        /// <summary>
        /// Writes one session's buffered rows, repeating the header lines at the top of every file.
        /// Returns false and stops at the first I/O error; files already written stay in
        /// outputfiles. Empty data writes nothing and returns true.
        /// </summary>
        protected bool outputcsvsession(ushort sessionindex, LinkedList<string> sessionheader, LinkedList<string> sessiondata, bool fragment, 
                                        string folder, string fileprefix, string extension,
			                            DataLoggerReportSuspendResumeMode suspendresumemode,
                                        LinkedList<string> outputfiles)
        {
            int i, size, partcount, partsplitcount;
			string pathname = Path.Combine(folder, String.Format("{0}-Session {1}", fileprefix, sessionindex + 1));
            size = sessiondata.Count;
			if (fragment)
			{ 
			    // Ceiling division of rows by 65530: 140000 rows gives 2, then 131060 < 140000
			    // raises it to 3 parts.
			    partsplitcount = size / 65530;
				if (partsplitcount * 65530 < size)
				{
					partsplitcount++;
				}
			}
			else
			{ 
				partsplitcount = 1;
			}
            partcount = 1;
            string thepathname;
            string newpathname;
            StreamWriter stream;
            LinkedListNode<string> node;
            LinkedListNode<string> datanode = sessiondata.First;
			bool result = true;
            while (size > 0)
			{
                int blocksize = size;

				if (fragment && blocksize > 65530)
				{
					blocksize = 65530;
				}
				bool blockresumemark;
                bool fixblock1name = false;
                // A single expected part uses the plain session name; otherwise names carry a Part
                // number counting from 1.
                if (partsplitcount == 1)
                {
                    thepathname = String.Format ("{0}.{1}", pathname, extension);
				}
				else
				{ 
					thepathname = String.Format ("{0} Part {1}.{2}", pathname, partcount, extension);
				}
                try
                {
                    stream = new StreamWriter(thepathname, false, Encoding.Default);
                    for (node = sessionheader.First; node != null; node = node.Next)
                    {
                        stream.WriteLine(node.Value);
                    }
                    for (i = 0; i < blocksize; i++)
                    {
                        // In NewFile mode the marker row is still written to the current file, and
                        // the file ends right after it. Raising partsplitcount makes the following
                        // files use Part names.
                        blockresumemark = (datanode.Value == SuspendResumeMarker);
                        stream.WriteLine(datanode.Value);
                        datanode = datanode.Next;
                        size--;
                        if (blockresumemark && suspendresumemode == DataLoggerReportSuspendResumeMode.NewFile)
                        {                            
                            if (partsplitcount == 1)
                            {
                                fixblock1name = true;
                            }
							partsplitcount++;
                            break;
                        }
                    }
                    stream.Close();
                    // A file first written under the plain name is renamed to Part 1 by copy then
                    // delete, once a marker shows that more parts follow.
                    if (fixblock1name)
                    {
                        newpathname = String.Format ("{0} Part 1.{1}", pathname, extension);
                        File.Copy(thepathname, newpathname);
                        File.Delete(thepathname);
                        thepathname = newpathname;
                    }
                    outputfiles.AddLast(thepathname);
                }
                catch
				{
					result = false;
					break;
				}
                partcount++;
            }
            return result;
        }        
        // -------------------------------------------------------------------------------------

        public bool LoadDataFromRawFile(string pathname, out int nfailedsectors)
        {
            bool result;
            nfailedsectors = 0;
            if (String.IsNullOrEmpty(pathname))
            {
                return false;
            }
            // The file must be exactly CapacityInBytes long before anything is read into
            // RawDataFile.
            FileInfo info = new FileInfo(pathname);
            if (info.Length != CapacityInBytes)
            {
                return false;
            }
            if (!RawDataFile.Read(pathname))
            {
                return false;
            }
            // Starts false and is OR-ed per sector, so the method succeeds if at least one sector
            // loads. Failures are counted in nfailedsectors, and an empty Sectors list returns
            // false with 0 failures.
            result = false;
            {
                bool sectorresult;
                LinkedListNode <DataLoggerSector> node = Sectors.First;
                while (node != null)
                {
                    sectorresult = node.Value.LoadDataOnlyFromRawData();
                    result |= sectorresult;
                    if (!sectorresult)
                    {
                        nfailedsectors++;
                    }
                    node = node.Next;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads straight into RawDataFile without the size check that LoadDataFromRawFile
        /// performs.
        /// </summary>
        public bool LoadRawFile(string pathname)
        {
            return RawDataFile.Read(pathname);
        }

        public RecordedDataSet WriteDataSet(EC3.Ec3Document template, RecordedTimebaseUnit timeunit)
        {
            return WriteDataSet(template, Sectors, timeunit);
        }

        /// <summary>
        /// Builds one timeline group with one millisecond timeline per session, in sorted sector
        /// order. Returns null when template is null and an empty data set when there are no
        /// sectors.
        /// </summary>
        public RecordedDataSet WriteDataSet(EC3.Ec3Document template, LinkedList<DataLoggerSector> inputsectors, RecordedTimebaseUnit timeunit)
        {
            if (template == null)
            {
                return null;
            }
            LinkedListNode<DataLoggerSector> sectornode;
            DataLoggerSector sector;
            ushort thissession;
            RecordedTimelineGroup timelinegroup;
            RecordedTimeline timeline;

            RecordedDataSet dataset = RecordedDataSet.NewDataSet();
            LinkedList<DataLoggerSector> sectorsinorder = sortsectorsinsessionorder(inputsectors);
            thissession = 0;
            sectornode = sectorsinorder.First;
            timeline = null;
            while (sectornode != null) {
                sector = sectornode.Value;
                // At a session change the previous timeline is closed with a NewLoggingSession
                // event before the next one is created. BeginTimeline runs before BeginWrite on
                // the new timeline.
                if (sectornode == sectorsinorder.First || thissession != sectornode.Value.SessionIndex) {
                    if (timeline != null) {
                        timeline.EndWriting(RecordedEventType.NewLoggingSession, null);
                    }
                    timelinegroup = dataset.NewTimelineGroup();
                    timeline = timelinegroup.NewTimeline(RecordedTimebaseUnit.Milliseconds, template);
                    sectornode.Value.BeginTimeline(timeline);
                    thissession = sectornode.Value.SessionIndex;
                    timeline.BeginWrite();
                }
                // Each sector decodes its frames from the shared raw buffer, adds them to the
                // current timeline, then clears them so only one sector's frames are held at once.
                sector.ReadDataFromAllSectorData(this.RawDataFile.Data);
                sector.AddTimelineData(timeline);
                sector.ClearFrames();
                sectornode = sectornode.Next;
            }
            // The final timeline is closed with RecordedEventType.None, since no further session
            // follows it.
            if (timeline != null) {
                timeline.EndWriting(RecordedEventType.None, null);
            }
            return dataset;
        }
    }
}
