/*
 * Holds one onboard data-logger sector and the channel and condition setup records that say what
 * it sampled, and turns its decoded frames into CSV text or timeline data. Each source record
 * binds a logger address and cell width to a template user item, while subclasses supply the byte
 * layouts and sector parsing through the abstract members. After frames are loaded, every CSV
 * member rebuilds the same filtered, ordered channel list and finds each event's column by
 * reference identity. Channel UserItem objects are shared mutable state: each raw value is pushed
 * into RawDecimalValue before its text is read.
 */
using EldaRix.Collections;
using EldaRix.EC3;
using EldaRix.EC3.Data;

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace EldaRix.Logging.Onboard
{
    #region --- template based types ---

    /// <summary>
    /// Base for one logged source: an address, a width code, a sign flag and the template user item
    /// it maps to. For bit-field sources, AbsoluteAddress carries a byte offset in bits 8–15 and a
    /// bit mask in its low byte.
    /// </summary>
    [XmlRoot("dataLoggerSourceRecord")]
    [XmlInclude(typeof(DataLoggerChannelRecord))]
    [XmlInclude(typeof(DataLoggerConditionRecord))]
    public abstract class DataLoggerSourceRecord : IStringKeyedObject
    {
        /// <summary>
        /// Rebuilt by Create and SynchronizeWithTemplate. A null value means the record is unbound,
        /// and the CSV and timeline members then skip the channel.
        /// </summary>
        [XmlIgnore]
        public UserItem UserItem;

        [XmlIgnore]
        public bool Signed;

        [XmlIgnore]
        public DataLoggerSourceDataType SourceType;

        [XmlIgnore]
        public uint AbsoluteAddress;

        /// <summary>
        /// Number of bytes one record takes in the buffers used by Write and Read, as set by each
        /// subclass.
        /// </summary>
        [XmlIgnore]
        public abstract byte RecordLength
        {
            get;
        }

        public abstract void Write(byte[] data, int offset);

        public abstract bool Read(byte[] data, int offset);

        /// <summary>
        /// Clear is virtual, so a subclass override runs here, before the subclass constructor body
        /// has run.
        /// </summary>
        public DataLoggerSourceRecord()
        {
            Clear();
        }

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        [XmlAttribute("tag")]
        public string Key
        {
            get;
            set;
        }

        public virtual void Clear()
        {
            UserItem = null;
            Signed = false;
            SourceType = DataLoggerSourceDataType.None;
            AbsoluteAddress = 0;
        }

        /// <summary>
        /// Returns false for a null template or one with no DataItem. Otherwise it binds a new
        /// UserItem and copies the key, sign, address and width from the template's data item.
        /// </summary>
        public virtual bool Create(Ec3UserItem itemtemplate)
        {
            if (itemtemplate == null) return false;
            if (itemtemplate.DataItem == null) return false;
            UserItem = new UserItem(itemtemplate);
            Key = itemtemplate.Key;
            Signed = itemtemplate.DataItem.IsSigned;
            AbsoluteAddress = itemtemplate.DataItem.VirtualClassAddress;
            // Cell width picks the source type. For example, BytesPerCell 3 gives
            // Data_24bit_Top16Only. The Field and full 24/32-bit types are never chosen here; only
            // decodeSourceType yields them.
            switch (itemtemplate.DataItem.BytesPerCell)
            {
            case 1: SourceType = DataLoggerSourceDataType.Data_8bit; break;
            case 2: SourceType = DataLoggerSourceDataType.Data_16bit; break;
            case 3: SourceType = DataLoggerSourceDataType.Data_24bit_Top16Only; break;
            case 4: SourceType = DataLoggerSourceDataType.Data_32bit_Top16Only; break;
            // For an unsupported width, UserItem, Key, Signed and AbsoluteAddress stay set from
            // the lines above, even though false is returned.
            default: return false;
            }
            return true;
        }

        /// <summary>
        /// For a bit-field source, adds bits 8–15 to the given base. For example, AbsoluteAddress
        /// 0x00001203 with base 0x100 gives 0x100 + 0x12 = 0x112. Any other type returns
        /// AbsoluteAddress unchanged.
        /// </summary>
        public uint GetAbsoluteAddress(uint bitfieldbase)
        {
            if (SourceType == DataLoggerSourceDataType.Data_8bit_Field) return bitfieldbase + ((AbsoluteAddress & 0x0000ff00) >> 8);
            return AbsoluteAddress;
        }

        public bool IsBitfield
        {
            get
            {
                if (SourceType != DataLoggerSourceDataType.Data_8bit_Field) return false;
                return true;
            }
        }

        /// <summary>
        /// Low byte of AbsoluteAddress. The setter keeps the upper 24 bits, so 0x00001203 with mask
        /// 0x08 becomes 0x00001208.
        /// </summary>
        public byte BitMask
        {
            get
            {
                return (byte)(AbsoluteAddress & 0x000000ff);
            }
            set
            {
                AbsoluteAddress = (AbsoluteAddress & 0xffffff00) | value;
            }
        }

        /// <summary>
        /// Drops the current binding first. A None source succeeds unbound; any other source must
        /// find a RAM item in the template at exactly AbsoluteAddress, and that item's key then
        /// replaces Key.
        /// </summary>
        public virtual bool SynchronizeWithTemplate(Ec3Document template)
        {
            UserItem = null;
            if (SourceType == DataLoggerSourceDataType.None)
            {
                return true;
            }

            Ec3UserItem tmplt = template.UserInterface.GetFirstRealRamItemWithAddress(AbsoluteAddress);

            if (tmplt == null)
            {
                return false;
            }

            UserItem = new UserItem(tmplt);
            Key = tmplt.Key;
            return true;
        }

        /// <summary>
        /// Compares key, sign, type and address only; the bound UserItem is not part of equality.
        /// </summary>
        public virtual bool IsEqual(DataLoggerSourceRecord other)
        {
            if (other == null) return false;
            if (Key != other.Key) return false;
            if (Signed != other.Signed) return false;
            if (SourceType != other.SourceType) return false;
            if (AbsoluteAddress != other.AbsoluteAddress) return false;
            return true;
        }

        /// <summary>
        /// Only the top three bits count, so 0x47 masks to 0x40 and gives Data_16bit. Code 0x00
        /// always decodes as Data_8bit.
        /// </summary>
        protected DataLoggerSourceDataType decodeSourceType(byte code)
        {
            code &= 0xe0;
            switch (code)
            {
            default: return DataLoggerSourceDataType.Data_8bit;
            case 0x40: return DataLoggerSourceDataType.Data_16bit;
            case 0x80: return DataLoggerSourceDataType.Data_24bit_Top16Only;
            case 0xc0: return DataLoggerSourceDataType.Data_32bit_Top16Only;
            case 0x20: return DataLoggerSourceDataType.Data_8bit_Field;
            case 0x60: return DataLoggerSourceDataType.Data_16bit_Field;
            case 0xa0: return DataLoggerSourceDataType.Data_24bit;
            case 0xe0: return DataLoggerSourceDataType.Data_32bit;
            }
        }

        /// <summary>
        /// Returns a code in the top three bits only. None and Data_8bit both encode as 0x00, which
        /// decodes back as Data_8bit.
        /// </summary>
        protected byte encodeSourceType(DataLoggerSourceDataType type)
        {
            switch (type)
            {
            default: return 0x00;
            case DataLoggerSourceDataType.Data_16bit: return 0x40;
            case DataLoggerSourceDataType.Data_24bit_Top16Only: return 0x80;
            case DataLoggerSourceDataType.Data_32bit_Top16Only: return 0xc0;
            case DataLoggerSourceDataType.Data_8bit_Field: return 0x20;
            case DataLoggerSourceDataType.Data_16bit_Field: return 0x60;
            case DataLoggerSourceDataType.Data_24bit: return 0xa0;
            case DataLoggerSourceDataType.Data_32bit: return 0xe0;
            }
        }
    }

    /// <summary>
    /// Channel source that adds a sampling interval code and the last formatted value that
    /// WriteCSVData holds from one frame to the next.
    /// </summary>
    [XmlRoot("dataLoggerChannelRecord")]
    public abstract class DataLoggerChannelRecord : DataLoggerSourceRecord
    {        
        [XmlAttribute("interval")]
        public int IntervalCode
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized. It keeps its value across frames and across WriteCSVData calls, so a
        /// channel with no new event repeats its previous text. Before any event it is null and
        /// writes an empty field.
        /// </summary>
        [XmlIgnore]
        public string CurrentText
        {
            get;
            set;
        }

        public DataLoggerChannelRecord()
        {
            Clear();
        }

        public override void Clear()
        {
            base.Clear();
            IntervalCode = 0;
        }

        /// <summary>
        /// Sets the interval only when the base Create succeeds; on failure IntervalCode keeps its
        /// earlier value.
        /// </summary>
        public virtual bool Create(Ec3UserItem itemtemplate, int intervalcode)
        {
            if (!base.Create(itemtemplate)) return false;
            IntervalCode = intervalcode;
            return true;
        }

        /// <summary>
        /// AreChannelSetupsEqual passes two channel records, so overload resolution picks this
        /// method. Intervals therefore count toward equality.
        /// </summary>
        public virtual bool IsEqual(DataLoggerChannelRecord other)
        {
            if (!base.IsEqual(other)) return false;
            if (IntervalCode != other.IntervalCode) return false;
            return true;
        }
    }

    /// <summary>
    /// Condition source: an action, a test type and a threshold value applied to the bound item.
    /// </summary>
    [XmlRoot("dataLoggerConditionRecord")]
    public abstract class DataLoggerConditionRecord : DataLoggerSourceRecord
    {
        [XmlAttribute("action")]
        public DataLoggerConditionActionType ActionType;

        [XmlAttribute("testtype")]
        public DataLoggerConditionTestType TestType;

        [XmlAttribute("threshold")]
        public long Threshold;

        public DataLoggerConditionRecord()
        {
            Clear();
        }

        public override void Clear()
        {
            base.Clear();
            ActionType = DataLoggerConditionActionType.None;
            TestType = DataLoggerConditionTestType.None;
            Threshold = 0;
        }

        /// <summary>
        /// Action, test and threshold are stored only when the base Create succeeds.
        /// </summary>
        public bool Create(Ec3UserItem itemtemplate, DataLoggerConditionActionType actiontype, DataLoggerConditionTestType testtype, long threshold)
        {
            if (!base.Create(itemtemplate)) return false;
            ActionType = actiontype;
            TestType = testtype;
            Threshold = threshold;
            return true;
        }
    }
    #endregion

    #region --- runtime types ---

    /// <summary>
    /// Data depends on Type: a raw channel value for channel data, the new time offset for Resume,
    /// or the unexpected byte for the frame start and end errors.
    /// </summary>
    public class DataLoggerEvent
    {
        public DataLoggerEventType Type;
        public DataLoggerChannelRecord ChannelRecord;
        public UInt32 Data;

        public DataLoggerEvent()
        {

        }
    }

    /// <summary>
    /// TimeStamp is treated as milliseconds by the CSV time conversions. Events is left null by the
    /// constructor, and readers here use it without a null check, so it must be assigned before a
    /// frame is added to a sector.
    /// </summary>
    public class DataLoggerFrame
    {
        public uint TimeStamp;
        public uint Address;
        public ushort ExtendedTime;
        public LinkedList<DataLoggerEvent> Events;

        public DataLoggerFrame()
        {

        }
    }

    /// <summary>
    /// Base for one logger sector: its setup records, the frames decoded from its data, and
    /// conversion of those frames to CSV or timeline form. Subclasses do the header and data
    /// parsing through the abstract members.
    /// </summary>
    public abstract class DataLoggerSector
    {
        public readonly DataLogger Parent;
        public ushort SectorAddress;
        public ushort SessionIndex;
        public ushort SectorIndex;

        public LinkedList<DataLoggerChannelRecord> Channels;
        public LinkedList<DataLoggerConditionRecord> Conditions;
        public LinkedList<DataLoggerFrame> Frames;

        /// <summary>
        /// Static, so one setting governs error-marker rows for every sector that WriteCSVData
        /// writes.
        /// </summary>
        public static bool WriteErrorMarkers;

        /// <summary>
        /// A null owner throws, because the CSV members read Parent.Profile and Parent.Template
        /// without further checks.
        /// </summary>
        public DataLoggerSector(DataLogger owner)
        {
            Parent = owner;
            if (Parent == null) throw new Exception("DataLoggerSector() - Null logger as parent.");
            Clear();
        }

        /// <summary>
        /// Assigns new lists rather than emptying the old ones, so any outside reference to a
        /// previous list keeps its contents.
        /// </summary>
        public virtual void Clear()
        {
            Channels = new LinkedList<DataLoggerChannelRecord>();
            Conditions = new LinkedList<DataLoggerConditionRecord>();
            Frames = new LinkedList<DataLoggerFrame>();
            SectorAddress = 0;
            SectorIndex = 0;
            SessionIndex = 0;
        }

        /// <summary>
        /// Drops decoded frames but keeps the channel and condition setups and the sector indices.
        /// </summary>
        public void ClearFrames()
        {
            Frames = new LinkedList<DataLoggerFrame>();
        }

        public abstract bool IsUsed
        {
            get;
        }

        [XmlIgnore]
        public abstract int RecordLength
        {
            get;
        }

        public abstract void WriteHeader(Byte[] data, int offset);

        public abstract bool ReadHeader(Byte[] data, int offset);

        public abstract bool ReadChannelSetups(UInt32 nchannels, Byte[] headerdata, int offset);

        public abstract bool ReadConditionSetups(UInt32 nconditions, Byte[] headerdata, int offset);

        public abstract bool ReadData(DataLogger parentlogger, Byte[] data, UInt32 startoffset, UInt32 endoffset);

        public abstract bool ReadDataFromAllSectorData(Byte[] data);

        /// <summary>
        /// Null template gives false. Otherwise every channel record is rebound, and then every
        /// condition record, including those after a record that failed to bind.
        /// </summary>
        public virtual bool SynchronizeWithTemplate(Ec3Document template)
        {
            if (template == null) return false;
            bool success = true;
            for (LinkedListNode<DataLoggerChannelRecord> record = Channels.First; record != null; record = record.Next)
            {
                success &= record.Value.SynchronizeWithTemplate(template);
            }
            for (LinkedListNode<DataLoggerConditionRecord> record = Conditions.First; record != null; record = record.Next)
            {
                success &= record.Value.SynchronizeWithTemplate(template);
            }
            return true;
        }

        public abstract string ExtendedCSVHeaderInfoString
        {
            get;
        }

        public abstract string ExtendedCSVSectorHeader
        {
            get;
        }

        public abstract string GetExtendedCSVSectorData(UInt32 eventtime);

        /// <summary>
        /// Builds the CSV preamble as rows: a session title, optional extended info, optional
        /// extrainfo, a blank row, the column title row and a blank row. Returns null when no
        /// channel passes the filter.
        /// </summary>
        public LinkedList<string> CreateCSVHeader(RecordedTimebaseUnit timeunit, string id, string serialnumber, DateTime timestamp,string extrainfo)
        {
            LinkedListNode<DataLoggerChannelRecord> rn;
            DataLoggerChannelRecord rd;
            int n, nn;

            LinkedList<string> rows = new LinkedList<string>();

            LinkedList<DataLoggerChannelRecord> records = new LinkedList<DataLoggerChannelRecord>();
            // Keeps channels that have a source type and a bound item and that the parent's
            // profile, if any, allows. List order fixes the column order used by the data writers.
            rn = Channels.First;
            while (rn != null)
            {
                rd = rn.Value;
                if (rd.SourceType == DataLoggerSourceDataType.None || rd.UserItem == null)
                {
                    rn = rn.Next;
                    continue;
                }
                if (Parent.Profile != null)
                {
                    if (!Parent.Profile.IsUserItemAllowed(rd.UserItem.Key))
                    {
                        rn = rn.Next;
                        continue;
                    }
                }
                records.AddLast(rd);
                rn = rn.Next;
            }

            nn = records.Count;
            if (nn == 0) return null;

            // Column layout: [0] time, [1] frame address, [2..] channel titles in filtered order.
            string[] header = new string[nn + 2];
            n = 2;
            rn = records.First;
            string headertitle;
            while (rn != null)
            {
                rd = rn.Value;
                // Numeric items get their unit appended, such as a title "Speed" with unit "km/h"
                // giving "Speed km/h". Text-based items show the title alone.
                if (!rd.UserItem.IsTextBased)
                {
                    headertitle = string.Format("{0} {1}", rd.UserItem.Title, rd.UserItem.DefiningUnitSymbol);
                }
                else
                {
                    headertitle = rd.UserItem.Title;
                }
                header[n] = headertitle;
                rn = rn.Next;
                n++;
            }

            // A time unit outside these four cases leaves header[0] null, which appends as an
            // empty field.
            switch (timeunit)
            {
            case RecordedTimebaseUnit.Milliseconds: header[0] = "Time (ms)"; break;
            case RecordedTimebaseUnit.Seconds: header[0] = "Time (s)"; break;
            case RecordedTimebaseUnit.Minutes: header[0] = "Time (min)"; break;
            case RecordedTimebaseUnit.Hours: header[0] = "Time (hr)"; break;
            }
            header[1] = " Frame Address";

            string csvsectorheader;
            // SessionIndex is zero-based, so session 0 is shown as "Session 1".
            headertitle = string.Format(
                "Session {0}, Logger Device Id {1}, Serial Number {2}, File Generated {3}",
                SessionIndex + 1, id, serialnumber, timestamp.ToString());
            rows.AddLast(headertitle);
            csvsectorheader = ExtendedCSVHeaderInfoString;
            if (csvsectorheader != null && csvsectorheader != "")
            {
                rows.AddLast(csvsectorheader);
            }

            // Joins the columns with commas and appends the extended sector header as extra
            // trailing columns when it is non-empty.
            StringBuilder sb = new StringBuilder();
            n = 0;
            while (n < nn + 2)
            {
                if (n > 0) sb.Append(",");
                sb.Append(header[n]);
                n++;
            }
            csvsectorheader = ExtendedCSVSectorHeader;
            if (csvsectorheader != null && csvsectorheader != "")
            {
                sb.Append(",");
                sb.Append(csvsectorheader);
            }
            if (extrainfo != null && extrainfo != "")
            {
                rows.AddLast(extrainfo);
            }

            rows.AddLast("");
            rows.AddLast(sb.ToString());
            rows.AddLast("");

            return rows;
        }

        /// <summary>
        /// Streams the same preamble as CreateCSVHeader straight to the file and adds to nrows for
        /// each write it counts. WriteCSVData measures its row limit against that same counter.
        /// Returns false for a null or read-only stream or when no channel passes the filter.
        /// </summary>
        public bool WriteCSVHeader(StreamWriter file, ref int nrows, RecordedTimebaseUnit timeunit, string id, string serialnumber)
        {
            LinkedListNode<DataLoggerChannelRecord> rn;
            DataLoggerChannelRecord rd;
            int n;
            DateTime tn = DateTime.Now;

            // The counter is reset before the checks, so it reads 0 after any failure return.
            nrows = 0;
            if (file == null) return false;
            if (!file.BaseStream.CanWrite) return false;

            LinkedList<DataLoggerChannelRecord> records = new LinkedList<DataLoggerChannelRecord>();
            rn = Channels.First;
            while (rn != null)
            {
                rd = rn.Value;
                if (rd.SourceType == DataLoggerSourceDataType.None || rd.UserItem == null)
                {
                    rn = rn.Next;
                    continue;
                }
                if (Parent.Profile != null)
                {
                    if (!Parent.Profile.IsUserItemAllowed(rd.UserItem.Key))
                    {
                        rn = rn.Next;
                        continue;
                    }
                }
                records.AddLast(rd);
                rn = rn.Next;
            }

            n = records.Count;
            if (n == 0) return false;

            // GetEntryAssembly can return null, such as under an unmanaged host. The generator
            // field is then left empty.
            System.Reflection.AssemblyName appdesc = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
            string appversion = string.Empty;
            if (appdesc != null)
            {
                appversion = string.Format("{0} v/{1}", appdesc.Name, appdesc.Version.ToString());
            }

            string templatefilename = string.Empty;
            if (Parent.Template != null)
            {
                templatefilename = Path.GetFileName(Parent.Template.Pathname);
            }
            
            string headerinfo = string.Format(
                "Session {0}, Logger Device Id {1}, Serial Number {2}, File Generated {3}, Template '{4}', Generator '{5}'",
                SessionIndex + 1, id, serialnumber, tn.ToString(), templatefilename, appversion);
            // Write without a line end, so the extended info below continues the same line. When
            // there is no extended info, WriteLine ends the line bare.
            file.Write(headerinfo);
            nrows++;

            headerinfo = ExtendedCSVHeaderInfoString;
            if (!string.IsNullOrEmpty(headerinfo))
            {
                file.WriteLine(headerinfo);
            }
            else
            {
                file.WriteLine();
            }
            nrows++;

            file.WriteLine();
            file.WriteLine();
            nrows += 2;

            switch (timeunit)
            {
            case RecordedTimebaseUnit.Milliseconds: file.Write("Time (ms)"); break;
            case RecordedTimebaseUnit.Seconds: file.Write("Time (s)"); break;
            case RecordedTimebaseUnit.Minutes: file.Write("Time (min)"); break;
            case RecordedTimebaseUnit.Hours: file.Write("Time (hr)"); break;
            }
            // The time label is followed by ",Frame Address," so the channel titles start straight
            // after that trailing comma.
            file.Write(",Frame Address,");

            rn = records.First;
            while (rn != null)
            {
                rd = rn.Value;
                if (!rd.UserItem.IsTextBased)
                {
                    headerinfo = string.Format("{0} {1}", rd.UserItem.Title, rd.UserItem.DefiningUnitSymbol);
                }
                else
                {
                    headerinfo = rd.UserItem.Title;
                }
                file.Write(headerinfo);
                // Commas go only between titles, so the row has no trailing separator before the
                // optional extended header.
                if (rn.Next != null) file.Write(",");
                rn = rn.Next;
            }

            if (!string.IsNullOrEmpty(ExtendedCSVSectorHeader))
            {
                file.Write(",");
                headerinfo = ExtendedCSVSectorHeader;
                file.Write(headerinfo);
            }

            file.WriteLine();
            nrows++;
            file.WriteLine();
            nrows++;

            return true;
        }

        public abstract uint StartOffsetFromPowerOn
        {
            get;
        }

        public abstract bool LoadDataOnlyFromRawData();

        public abstract bool LoadHeaderFromRawData(ushort sectoraddress, Ec3Document template);

        /// <summary>
        /// Items with scaling or a state map give their formatted Text; others give the decimal
        /// value. Callers set RawDecimalValue just before, and the text reflects that value.
        /// </summary>
        private string getChannelText(UserItem item)
        {
            if (item.Definition.OutputAxis.IsScalingDefined || item.Definition.OutputAxis.IsStateMapDefined) return item.Text;
            else return item.DecimalValue.ToString();
        }

        /// <summary>
        /// Appends one CSV row per frame to rows, using the same filtered columns as
        /// CreateCSVHeader. Returns false and appends nothing when no channel passes the filter.
        /// </summary>
        public bool CreateCSVData(DataLoggerReportSuspendResumeMode suspendresumemode,
            RecordedTimebaseUnit timeunit, UInt32 startoffset, LinkedList<string> rows)
        {
            LinkedListNode<DataLoggerFrame> rf;
            LinkedListNode<DataLoggerEvent> re;
            LinkedListNode<DataLoggerChannelRecord> rn;
            DataLoggerChannelRecord rd;
            DataLoggerFrame frame;
            DataLoggerEvent evt;
            int n, nn;
            string rowtext;
            UInt32 timestamp;
            bool found;
            StringBuilder rb;

            LinkedList<DataLoggerChannelRecord> records = new LinkedList<DataLoggerChannelRecord>();
            rn = Channels.First;
            while (rn != null)
            {
                rd = rn.Value;
                if (rd.SourceType == DataLoggerSourceDataType.None || rd.UserItem == null)
                {
                    rn = rn.Next;
                    continue;
                }
                if (Parent.Profile != null)
                {
                    if (!Parent.Profile.IsUserItemAllowed(rd.UserItem.Key))
                    {
                        rn = rn.Next;
                        continue;
                    }
                }
                records.AddLast(rd);
                rn = rn.Next;
            }

            nn = records.Count;
            if (nn == 0) return false;

            // Reused across frames and only overwritten on change, so a channel with no event in a
            // frame keeps its last text.
            string[] header = new string[nn + 2];
            // Last raw value per column; null until the column's first event, which forces its
            // text to be built.
            UInt32?[] current = new UInt32?[nn + 2];

            string framenumberstring;

            bool extraheader = false;
            string csvsectorheader;
            csvsectorheader = ExtendedCSVSectorHeader;
            if (csvsectorheader != null && csvsectorheader != "")
            {
                extraheader = true;
            }

            rf = Frames.First;
            while (rf != null)
            {
                frame = rf.Value;
                // A frame holding one Resume event only marks a suspend/resume point. It emits a
                // marker row unless the mode is None, and never emits a data row.
                if (frame.Events.Count == 1)
                {
                    evt = frame.Events.First.Value;
                    if (evt.Type == DataLoggerEventType.Resume)
                    {
                        timestamp = evt.Data;
                        if (suspendresumemode != DataLoggerReportSuspendResumeMode.None)
                        {
                            rows.AddLast("SUSPEND/RESUME");
                        }
                        rf = rf.Next;
                        continue;
                    }
                }
                // Time is relative to startoffset. For example, a TimeStamp of 5000 with an offset
                // of 2000 in Seconds gives "3.000", and in Minutes gives "0.050".
                timestamp = frame.TimeStamp - startoffset;
                switch (timeunit)
                {
                case RecordedTimebaseUnit.Milliseconds: header[0] = string.Format("{0}", timestamp); break;
                case RecordedTimebaseUnit.Seconds: header[0] = string.Format("{0:F03}", timestamp / 1000.0); break;
                case RecordedTimebaseUnit.Minutes: header[0] = string.Format("{0:F03}", timestamp / (60 * 1000.0)); break;
                case RecordedTimebaseUnit.Hours: header[0] = string.Format("{0:F03}", timestamp / (60 * 60 * 1000.0)); break;
                }
                // Frame address as eight hex digits with a leading " h ", such as " h 0000ABCD".
                framenumberstring = string.Format(" h {0:X08}", frame.Address);
                header[1] = framenumberstring;

                re = frame.Events.First;
                while (re != null)
                {
                    evt = re.Value;
                    if (evt.ChannelRecord != null)
                    {
                        // Channel columns start at index 2, after time and address. Events for
                        // channels removed by the filter find no column and are ignored.
                        n = 2;
                        found = false;
                        rn = records.First;
                        rd = null;
                        while (rn != null)
                        {
                            rd = rn.Value;
                            if (object.ReferenceEquals(rd, evt.ChannelRecord))
                            {
                                found = true;
                                break;
                            }
                            rn = rn.Next;
                            n++;
                        }
                        if (found)
                        {
                            rd.UserItem.RawDecimalValue = evt.Data;
                            // Text is rebuilt only on the first value or a changed raw value.
                            // RawDecimalValue is still updated for every event.
                            if (!current[n].HasValue)
                            {
                                header[n] = getChannelText(rd.UserItem);
                            }
                            else if (current[n].Value != evt.Data)
                            {
                                header[n] = getChannelText(rd.UserItem);
                            }
                            current[n] = evt.Data;
                        }
                    }
                    re = re.Next;
                }

                rb = new StringBuilder();
                n = 0;
                while (n < nn + 2)
                {
                    if (n > 0) rb.Append(",");
                    rb.Append(header[n]);
                    n++;
                }
                if (extraheader)
                {
                    rb.Append(",");
                    // The extended data receives the frame's absolute TimeStamp, not the
                    // offset-adjusted time.
                    rb.Append(GetExtendedCSVSectorData(rf.Value.TimeStamp));
                }
                rowtext = rb.ToString();

                rows.AddLast(rowtext);

                rf = rf.Next;
            }

            return true;
        }

        /// <summary>
        /// Writes data rows from frameposition onward until the frames run out or nrows passes
        /// maxrows. frameposition is updated so a later call resumes where this one stopped.
        /// Returns Empty when no channel passes the filter.
        /// </summary>
        public WriteCSVResult WriteCSVData(StreamWriter file, ref int nrows,
            int maxrows, DataLoggerReportSuspendResumeMode markresume, 
            RecordedTimebaseUnit timeunit, UInt32 startoffset, ref LinkedListNode<DataLoggerFrame> frameposition)
        {
            if (file == null) return WriteCSVResult.Error;
            if (!file.BaseStream.CanWrite) return WriteCSVResult.Error;
            // A zero or negative limit means 100000 rows.
            if (maxrows <= 0) maxrows = 100000;

            LinkedListNode<DataLoggerEvent> re;
            LinkedListNode<DataLoggerChannelRecord> rn;
            DataLoggerChannelRecord rd;
            DataLoggerFrame frame;
            DataLoggerEvent evt;
            int n, nn;
            UInt32 timestamp;
            bool found;

            LinkedList<DataLoggerChannelRecord> records = new LinkedList<DataLoggerChannelRecord>();
            rn = Channels.First;
            while (rn != null)
            {
                rd = rn.Value;
                if (rd.SourceType == DataLoggerSourceDataType.None || rd.UserItem == null)
                {
                    rn = rn.Next;
                    continue;
                }
                if (Parent.Profile != null)
                {
                    if (!Parent.Profile.IsUserItemAllowed(rd.UserItem.Key))
                    {
                        rn = rn.Next;
                        continue;
                    }
                }
                records.AddLast(rd);
                rn = rn.Next;
            }

            nn = records.Count;
            if (nn == 0) return WriteCSVResult.Empty;

            bool extraheader = false;
            string csvsectorheader;
            csvsectorheader = ExtendedCSVSectorHeader;
            if (!string.IsNullOrEmpty(csvsectorheader))
            {
                extraheader = true;
            }

            if (frameposition == null) frameposition = Frames.First;
            // The check runs before each row, so one more row can be written at the limit. For
            // example, with maxrows 100 and nrows 100, a row is written and nrows becomes 101.
            while (frameposition != null && nrows <= maxrows)
            {
                frame = frameposition.Value;
                if (frame.Events.Count == 1)
                {
                    evt = frame.Events.First.Value;
                    if (evt.Type == DataLoggerEventType.Resume)
                    {
                        timestamp = evt.Data;
                        if (markresume != DataLoggerReportSuspendResumeMode.None)
                        {
                            file.WriteLine("SUSPEND/RESUME");
                            nrows++;
                            // In NewFile mode the method returns straight after the marker,
                            // already pointing past the resume frame, so the caller can open a new
                            // file and continue.
                            if (markresume == DataLoggerReportSuspendResumeMode.NewFile)
                            {
                                frameposition = frameposition.Next;
                                // force file close and reopen for new sector on continued reporting
                                return WriteCSVResult.SuspendResume;
                            }
                        }
                        frameposition = frameposition.Next;
                        continue;
                    }
                    else if (evt.Type == DataLoggerEventType.FrameStartError)
                    {
                        if (WriteErrorMarkers)
                        {
                            file.WriteLine(string.Format("E! Unexpected byte 0x{0:X02} at start of frame.", evt.Data));
                        }
                    }
                }
                // Same offset arithmetic as CreateCSVData. For example, TimeStamp 90000 with
                // offset 0 in Minutes gives "1.500".
                timestamp = frame.TimeStamp - startoffset;
                string rowinfo = string.Empty;
                switch (timeunit)
                {
                case RecordedTimebaseUnit.Milliseconds:
                    rowinfo = string.Format("{0}, h {1:X08}", timestamp, frame.Address);
                    break;
                case RecordedTimebaseUnit.Seconds:
                    rowinfo = string.Format("{0:F03}, h {1:X08}", timestamp / 1000.0, frame.Address);
                    break;
                case RecordedTimebaseUnit.Minutes:
                    rowinfo = string.Format("{0:F03}, h {1:X08}", timestamp / (60 * 1000.0), frame.Address);
                    break;
                case RecordedTimebaseUnit.Hours:
                    rowinfo = string.Format("{0:F03}, h {1:X08}", timestamp / (60 * 60 * 1000.0), frame.Address);
                    break;
                }
                file.Write(rowinfo);
                file.Write(",");

                re = frame.Events.First;
                while (re != null)
                {
                    evt = re.Value;
                    // Matches by reference and stores the formatted text on the record, where it
                    // persists for later frames and later calls.
                    if (evt.ChannelRecord != null)
                    {
                        n = 1;
                        found = false;
                        rn = records.First;
                        rd = null;
                        while (rn != null)
                        {
                            rd = rn.Value;
                            if (object.ReferenceEquals(rd, evt.ChannelRecord))
                            {
                                found = true;
                                break;
                            }
                            rn = rn.Next;
                            n++;
                        }
                        if (found)
                        {
                            rd.UserItem.RawDecimalValue = evt.Data;
                            rd.CurrentText = getChannelText( rd.UserItem);
                        }
                    }
                    re = re.Next;
                }

                // Every filtered channel writes its CurrentText, whether or not this frame changed
                // it.
                n = 1;
                rn = records.First;
                while (rn != null)
                {
                    rd = rn.Value;
                    file.Write(rd.CurrentText);
                    if (rn.Next != null) file.Write(",");
                    rn = rn.Next;
                    n++;
                }
                if (extraheader)
                {
                    file.Write(",");
                    file.Write(GetExtendedCSVSectorData(frame.TimeStamp));
                }
                file.WriteLine();
                nrows++;

                // Only the last event is checked for an end-of-frame error, and only when markers
                // are enabled.
                if (frame.Events.Last != null)
                {
                    if (WriteErrorMarkers)
                    {
                        if (frame.Events.Last.Value.Type == DataLoggerEventType.FrameEndError)
                        {
                            file.WriteLine(string.Format("E! Unexpected byte 0x{0:X02} at end of frame.",
                                frame.Events.Last.Value.Data));
                        }
                    }
                }

                frameposition = frameposition.Next;
            }

            // Full signals that frames remain after the limit was reached. Otherwise the method
            // returns Success, including after writing nothing from an empty frame list.
            if (nrows >= maxrows && frameposition != null) return WriteCSVResult.Full;

            return WriteCSVResult.Success;
        }

        /// <summary>
        /// Registers every bound channel's definition and the session, sector and resume event
        /// definitions with the timeline. Returns true only when every channel had a source type
        /// and a bound item; the event definitions are added either way.
        /// </summary>
        public virtual bool BeginTimeline(RecordedTimeline timeline)
        {
            if (timeline == null) return false;

            bool error = true;
            for (LinkedListNode<DataLoggerChannelRecord> record = Channels.First;
                record != null;
                record = record.Next)
            {
                DataLoggerChannelRecord rd = record.Value;
                if (rd.SourceType != DataLoggerSourceDataType.None && rd.UserItem != null)
                {
                    timeline.AddChannel(rd.UserItem.Definition, false);
                }
                else error = false;
            }

            timeline.AddEventDefinition("¬SESSION", RecordedEventType.NewLoggingSession, RecordedDataType.Int16);
            timeline.AddEventDefinition("¬SECTOR", RecordedEventType.NewLoggingSector, RecordedDataType.Int16);
            timeline.AddEventDefinition("¬RESUME", RecordedEventType.Resumed);

            return error;
        }

        /// <summary>
        /// Appends this sector's frames to the timeline, starting a new span when needed. Only
        /// channel values that differ from the timeline's last value produce data.
        /// </summary>
        public virtual bool AddTimelineData(RecordedTimeline timeline)
        {
            if (timeline == null) return false;

            DataLoggerFrame frame;
            DataLoggerEvent evt;

            UInt32 nextoffset = StartOffsetFromPowerOn;
            bool newspan = false;
            // A new span is needed when there is none, or when this sector starts earlier than the
            // current span's last frame or its start. For example, a span starting at 1000 whose
            // current frame is at 500 ends at 1500, so a sector starting at 1200 opens a new span.
            if (timeline.CurrentSpan == null) newspan = true;
            else if (timeline.CurrentSpan.CurrentFrame != null)
            {
                if (nextoffset < timeline.CurrentSpan.StartTimeTickOffset + timeline.CurrentSpan.CurrentFrame.Time)
                {
                    newspan = true;
                }
            }
            else if (nextoffset < timeline.CurrentSpan.StartTimeTickOffset)
            {
                newspan = true;
            }

            if (newspan)
            {
                timeline.NewSpan(RecordedEventType.NewLoggingSector, nextoffset);
            }

            LinkedListNode<DataLoggerFrame> rf = Frames.First;
            while (rf != null)
            {
                frame = rf.Value;
                if (frame.Events.Count == 1)
                {
                    evt = frame.Events.First.Value;
                    if (evt.Type == DataLoggerEventType.Resume)
                    {
                        // A resume closes the current span at the last frame time and opens a
                        // Resumed span at the event's time, to be ended as Suspended.
                        timeline.CurrentSpan.EndWriting(nextoffset);
                        nextoffset = evt.Data;
                        RecordedDataSpan newsp = timeline.NewSpan(RecordedEventType.Resumed, nextoffset);
                        newsp.EndAction = RecordedEventType.Suspended;
                        rf = rf.Next;
                        continue;
                    }
                }

                // The frame time is kept so a following resume can close the span at it.
                nextoffset = frame.TimeStamp;
                RecordedFrame timelineframe = null;
                for (LinkedListNode<DataLoggerEvent> re = frame.Events.First; re != null; re = re.Next)
                {
                    evt = re.Value;
                    // Treats every ChannelData event as having a ChannelRecord and uses its Key as
                    // the timeline channel key.
                    if (evt.Type == DataLoggerEventType.ChannelData &&
                        timeline.HasSimpleChannelDataChanged(evt.ChannelRecord.Key, evt.Data))
                    {
                        if (timelineframe == null)
                        {
                            // A timeline frame is created only once some channel's value has
                            // changed, so frames with no changes add nothing. Its time is counted
                            // from the span's start, and the address is cut to 16 bits here.
                            timelineframe = timeline.CurrentSpan.NewFrame((uint)(nextoffset - timeline.CurrentSpan.StartTimeTickOffset), (ushort)frame.Address);
                        }
                        timelineframe.NewSimpleChannelData(evt.ChannelRecord.Key, evt.Data);
                    }
                }
                if (timelineframe != null) timelineframe.EndWriting();
                rf = rf.Next;
            }

            // A span opened here that received no frames is removed, so sectors without changes
            // leave no empty span.
            if (newspan && timeline.CurrentSpan.Frames.Count == 0) timeline.DeleteCurrentSpan();

            return true;
        }

        /// <summary>
        /// True when both sectors have the same number of channel setups and each pair, compared in
        /// list order, is equal including the interval. Condition setups are not compared.
        /// </summary>
        public bool AreChannelSetupsEqual(DataLoggerSector other)
        {
            if (other == null) return false;
            if (Channels.Count != other.Channels.Count) return false;
            DataLoggerChannelRecord rec;
            DataLoggerChannelRecord recd;
            LinkedListNode<DataLoggerChannelRecord> rn = Channels.First;
            LinkedListNode<DataLoggerChannelRecord> rnd = other.Channels.First;
            while (rn != null && rnd != null)
            {
                rec = rn.Value;
                recd = rnd.Value;
                if (!rec.IsEqual(recd)) return false;
                rn = rn.Next;
                rnd = rnd.Next;
            }

            return true;
        }
    }
    #endregion
}
