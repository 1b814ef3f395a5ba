/*
 * Decodes the fixed-layout header of an onboard logger file, its channel table, and the grouping
 * of consecutive files into recording spans. FromBytes checks two marker bits, then reads the
 * start event, start date, session and session index at fixed byte offsets, followed by optional
 * ECU fields gated by how many bytes were supplied. Only a full 512-byte block also yields the 64
 * channel records stored at offset 256. Each Type3LoggerChannel decodes one 4-byte record into
 * type, mode, period and address and extracts little-endian sample values. Type3LoggerSpan
 * estimates per-file timing by linear interpolation between its first and last file, and
 * Type3LoggerSpanList aggregates date ranges and file counts over several spans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EldaRix.Logging.Onboard
{
    /// <summary>
    /// Decoded header of one logger file. Every field except FileName has a protected setter and is
    /// filled by FromBytes, so callers outside the class only read them.
    /// </summary>
    public class Type3LoggerFileHeader
    {
        public UInt32 FileNumber { get; protected set; }
        /// <summary>
        /// True only when at least 512 bytes were supplied and the channel table was read; a
        /// header-only result leaves it false and Channels empty.
        /// </summary>
        public Boolean IsComplete { get; protected set; }
        public Int32 Revision { get; protected set; }
        public String FileName { get; set; }

        public Type3LoggerFileStartEvent StartEvent { get; protected set; }
        /// <summary>
        /// Maps the raw start code onto the shared RecordedEventType. Both full-memory reset
        /// variants report InternalReset, the same as a plain internal reset, and any unlisted code
        /// gives None.
        /// </summary>
        public RecordedEventType StandardStartEvent
        {
            get
            {
                switch (StartEvent)
                {
                    case Type3LoggerFileStartEvent.InternalReset: return RecordedEventType.InternalReset;
                    case Type3LoggerFileStartEvent.InternalFastReset: return RecordedEventType.InternalResetFast;
                    case Type3LoggerFileStartEvent.Logging: return RecordedEventType.NewLoggingSector;
                    case Type3LoggerFileStartEvent.MemoryBusy: return RecordedEventType.MemoryBusy;
                    case Type3LoggerFileStartEvent.Resume: return RecordedEventType.ResumedDueToUserConditions;
                    case Type3LoggerFileStartEvent.SystemReset: return RecordedEventType.SystemReset;
                    case Type3LoggerFileStartEvent.SystemFastReset: return RecordedEventType.SystemResetFast;
                    case Type3LoggerFileStartEvent.ToolStop: return RecordedEventType.StartedByUser;
                    case Type3LoggerFileStartEvent.DataChange: return RecordedEventType.ConfigDataChange;
                    case Type3LoggerFileStartEvent.Wrap: return RecordedEventType.MemoryFull;
                    case Type3LoggerFileStartEvent.SystemResetFullUnsign: return RecordedEventType.InternalReset;
                    case Type3LoggerFileStartEvent.SystemResetFullSign: return RecordedEventType.InternalReset;
                    default: return RecordedEventType.None;
                }
            }
        }
        /// <summary>
        /// Display text for the start event; codes not listed here, including values the raw byte
        /// cast can produce beyond the enum, give "-".
        /// </summary>
        public String StartEventText
        {
            get
            {
                switch (StartEvent)
                {
                    case Type3LoggerFileStartEvent.SystemReset: return "Software Reset";
                    case Type3LoggerFileStartEvent.SystemFastReset: return "Software Reset (RAM)";
                    case Type3LoggerFileStartEvent.InternalReset: return "Internal Reset";
                    case Type3LoggerFileStartEvent.InternalFastReset: return "Internal Reset (RAM)";
                    case Type3LoggerFileStartEvent.Logging: return "Continuation";
                    case Type3LoggerFileStartEvent.Resume: return "Conditional Start";
                    case Type3LoggerFileStartEvent.ToolStop: return "Data Viewed";
                    case Type3LoggerFileStartEvent.MemoryBusy: return "Memory Busy";
                    case Type3LoggerFileStartEvent.DataChange: return "Config Data Change";
                    case Type3LoggerFileStartEvent.Wrap: return "Memory Full - Wrap Around";
                    case Type3LoggerFileStartEvent.SystemResetFullUnsign: return "Reset with Full Memory (unsigned)";
                    case Type3LoggerFileStartEvent.SystemResetFullSign: return "Reset with Full Memory (signed)";
                    default: return "-";
                }
            }
        }

        public DateTime StartDateTime { get; protected set; }
        public UInt32 Session { get; protected set; }
        public UInt32 SessionIndex { get; protected set; }
        public String ECUSoftware { get; protected set; }
        public String StartDateString
        {
            get
            {
                return StartDateTime.ToShortDateString();
            }
        }

        public String StartTimeString
        {
            get
            {
                return StartDateTime.ToShortTimeString();
            }
        }

        public String StartDateTimeString
        {
            get
            {
                return StartDateTime.ToString("yyyy MMMMM dd  HH:mm");
            }
        }

        /// <summary>
        /// Filled by FromBytes in table order, with empty slots skipped, so a channel's position in
        /// this list is not its slot number in the table.
        /// </summary>
        public LinkedList<Type3LoggerChannel> Channels { get; protected set; }
        public UInt32 ECUHybridSerialNumber { get; protected set; }
        public UInt16 ECUHarnessSerialNumber { get; protected set; }
        public UInt16 EngineSerialNumber { get; protected set; }
        public UInt16 WriteErrors { get; protected set; }
        public Byte LastWriteError { get; protected set; }
        public UInt16 MaxWriteCycles { get; protected set; }
        public UInt16 LastWriteCycles { get; protected set; }
        public UInt16 ProgramErrors { get; protected set; }
        public UInt16 LastProgramError { get; protected set; }

        /// <summary>
        /// Channels is created here so it is never null, even on a header-only result.
        /// </summary>
        public Type3LoggerFileHeader(UInt32 nfile)
        {
            FileNumber = nfile;
            Channels = new LinkedList<Type3LoggerChannel>();
        }

        /// <summary>
        /// Returns null if the file cannot be opened or read. The buffer handed on holds at most 512
        /// bytes, so a shorter file reaches the byte overload short rather than zero-filled.
        /// </summary>
        public static Type3LoggerFileHeader FromBytes(String pathname, UInt32 nfile)
        {
            try
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(pathname)))
                {
                    // ReadBytes returns fewer than 512 bytes for a shorter file, and the byte
                    // overload uses that real length to decide which optional fields it reads.
                    Byte[] b = r.ReadBytes(512);
                    return Type3LoggerFileHeader.FromBytes(b, nfile);
                }
            }
            catch
            {
                // Any exception yields null, including one thrown while parsing the bytes, not
                // just one from opening the file.
                return null;
            }
        }

        public static Type3LoggerFileHeader FromBytes(Byte[] inputbytes, UInt32 nfile)
        {
            Type3LoggerFileHeader head = new Type3LoggerFileHeader(nfile);
            if (inputbytes == null)
            {
                return null;
            }
            // 17 bytes is the minimum because the fixed fields run through byte 16, the most
            // significant byte of Session.
            if (inputbytes.Length < 17)
            {
                return null;
            }

            Byte[] bytes;
            // Short input is copied into a zeroed 512-byte buffer so fixed-offset reads cannot run
            // past the end. The optional fields below still test inputbytes.Length, so the padding
            // zeros never turn into field values.
            if (inputbytes.Length < 512)
            {
                bytes = new Byte[512];
                Array.Copy(inputbytes, bytes, inputbytes.Length);
            }
            else
            {
                bytes = inputbytes;
            }

            head.IsComplete = false;
            // The first byte must be 0xda and byte 1 must have both 0x50 bits set, otherwise the
            // data is not taken as a header. For example, a byte 1 of 0x53 passes and gives
            // Revision 3.
            if (bytes[0] != 0xda)
            {
                return null;
            }
            if ((bytes[1] & 0x50) != 0x50)
            {
                return null;
            }
            head.Revision = bytes[1] & 0x0f;
            // The cast is unchecked; codes without an enum member fall through to the default
            // branches of StandardStartEvent and StartEventText.
            head.StartEvent = (Type3LoggerFileStartEvent)bytes[2];
            DateTime? dt = Type3LoggerData.GetDateTimeFromBytes(bytes, 7);
            // An unparseable start date rejects the whole header, not just that field.
            if (dt.HasValue == false)
            {
                return null;
            }
            head.StartDateTime = dt.Value;
            // Session is little-endian in bytes 13–16, with bytes[13] least significant: bytes 01
            // 02 00 00 give 0x0201 = 513. SessionIndex below is built the same way from bytes 3–6.
            head.Session = bytes[16];
            head.Session <<= 8;
            head.Session |= bytes[15];
            head.Session <<= 8;
            head.Session |= bytes[14];
            head.Session <<= 8;
            head.Session |= bytes[13];
            head.SessionIndex = bytes[6];
            head.SessionIndex <<= 8;
            head.SessionIndex |= bytes[5];
            head.SessionIndex <<= 8;
            head.SessionIndex |= bytes[4];
            head.SessionIndex <<= 8;
            head.SessionIndex |= bytes[3];
            // Four bytes (17–20) are turned directly into chars by byte value. The field is set
            // only when at least 21 bytes were supplied; otherwise ECUSoftware stays null.
            if (inputbytes.Length >= 21)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append((Char)bytes[17]);
                sb.Append((Char)bytes[18]);
                sb.Append((Char)bytes[19]);
                sb.Append((Char)bytes[20]);
                head.ECUSoftware = sb.ToString();
            }
            // The serial number is read little-endian from bytes 21–24, but only when at least 29
            // bytes were supplied; otherwise it stays 0.
            if (inputbytes.Length >= 29)
            {
                head.ECUHybridSerialNumber = bytes[24];
                head.ECUHybridSerialNumber <<= 8;
                head.ECUHybridSerialNumber |= bytes[23];
                head.ECUHybridSerialNumber <<= 8;
                head.ECUHybridSerialNumber |= bytes[22];
                head.ECUHybridSerialNumber <<= 8;
                head.ECUHybridSerialNumber |= bytes[21];
            }

            if (inputbytes.Length < 512)
            {
                return head;  //  file too small for tool data  (header only)
            }

            head.IsComplete = true;
            // The table holds 64 records of 4 bytes each from offset 256, covering bytes 256–511
            // and filling the 512-byte block exactly. The offset advances even for skipped empty
            // records so later records stay aligned.
            Int32 recoffset = 256;

            for (Int32 i = 0; i < 64; i++)
            {
                Type3LoggerChannel cr = Type3LoggerChannel.ReadRecord(bytes, recoffset);
                if (cr != null)
                {
                    head.Channels.AddLast(cr);
                }
                recoffset += 4;
            }

            return head;
        }

        /// <summary>
        /// Returns null when group is null; otherwise template must be non-null, since it is
        /// dereferenced. Nine source-error event names are registered on every new timeline. Each
        /// channel is then matched to the template's first real RAM item with the same segment and
        /// address, and channels without a match are dropped without notice. For bitfield channels
        /// the lookup uses the remapped Address, and Mask is not passed on.
        /// </summary>
        public RecordedTimeline NewTimeline(RecordedTimelineGroup group, Int32 timebase, EldaRix.EC3.Ec3Document template)
        {
            if (group == null)
            {
                return null;
            }
            RecordedTimeline t = group.NewTimeline(RecordedTimebaseUnit.Milliseconds, (Double)timebase, template);
            t.AddEventDefinition("_ERROBL_NODATA", RecordedEventType.SourceErrorNoData);
            t.AddEventDefinition("_ERROBL_INVALIDMINTICK", RecordedEventType.SourceErrorInvalidMinimumTickInterval);
            t.AddEventDefinition("_ERROBL_TICKCOUNTFRAMENOPAD", RecordedEventType.SourceErrorTickCountFrameNoPadding);
            t.AddEventDefinition("_ERROBL_STDRESUMENOSUPPORT", RecordedEventType.SourceErrorStandardResumeNotSupported);
            t.AddEventDefinition("_ERROBL_INVALIDDATETIME", RecordedEventType.SourceErrorInvalidDateTime);
            t.AddEventDefinition("_ERROBL_DATAFRAMEOUTOFSYNC", RecordedEventType.SourceErrorDataFramesOutOfSync);
            t.AddEventDefinition("_ERROBL_FRAMEEXPECTED", RecordedEventType.SourceErrorFrameExpected);
            t.AddEventDefinition("_ERROBL_DATAFRAMENOPAD", RecordedEventType.SourceErrorDataFrameNoPadding);
            t.AddEventDefinition("_ERROBL_UNHANDLEDFRAMETYPE", RecordedEventType.SourceErrorUnhandledFrameType);

            foreach (Type3LoggerChannel lc in Channels)
            {
                EldaRix.EC3.Ec3UserItem ui = template.UserInterface.GetFirstRealRamItemWithAddress(lc.Segment, lc.Address);
                if (ui != null)
                {
                    t.AddChannel(ui, false);
                }
            }
            return t;
        }
    }

    /// <summary>
    /// One 4-byte channel record. Byte 0 holds the type code (bits 7–5 data type, bits 4–2 mode,
    /// bits 1–0 segment), bytes 1–2 the address low and high, and byte 3 the interval code.
    /// Instances come only from ReadRecord because the constructor is protected.
    /// </summary>
    public class Type3LoggerChannel
    {
        /// <summary>
        /// Public and static, so a change affects the Address of every bitfield channel in the
        /// process.
        /// </summary>
        public static UInt16 BitfieldBaseAddress = 0xfd00;

        protected Byte m_typecode;
        protected Byte m_intervalcode;
        protected UInt32 m_address;

        public Type3LoggerChannelType DataType
        {
            get
            {
                // The top three bits select the type. With bit 5 set, 0xa0 and 0xe0 are
                // full-width, while 0x80 and 0xc0 keep only the top 16 bits. Example: type code
                // 0x45 masks to 0x40, giving Data_16bit.
                switch (m_typecode & 0xe0)
                {
                    case 0x00: return Type3LoggerChannelType.Data_8bit;
                    case 0x40: return Type3LoggerChannelType.Data_16bit;
                    case 0x80: return Type3LoggerChannelType.Data_24bit_Top16Only;
                    case 0xc0: return Type3LoggerChannelType.Data_32bit_Top16Only;
                    case 0x20: return Type3LoggerChannelType.Data_8bit_Field;
                    case 0x60: return Type3LoggerChannelType.Data_16bit_Field;
                    case 0xa0: return Type3LoggerChannelType.Data_24bit;
                    case 0xe0: return Type3LoggerChannelType.Data_32bit;
                    default: return Type3LoggerChannelType.None;
                }
            }
        }

        public Type3LoggerChannelMode Mode
        {
            get
            {
                // Bits 4–2 select the mode, with two codes per mode; 0x00 and 0x1c both give
                // Instant. Example: 0x45 & 0x1c = 0x04, which gives Mean.
                switch (m_typecode & 0x1c)
                {
                    case 0x04:
                    case 0x18:
                        return Type3LoggerChannelMode.Mean;
                    case 0x08:
                    case 0x10:
                        return Type3LoggerChannelMode.MinSeen;
                    case 0x0c:
                    case 0x14:
                        return Type3LoggerChannelMode.MaxSeen;
                    default:
                        return Type3LoggerChannelMode.Instant;
                }
            }
        }

        public Type3DataLoggerPeriod PeriodType
        {
            get
            {
                return (Type3DataLoggerPeriod)m_intervalcode;
            }
        }

        /// <summary>
        /// Sample interval in milliseconds; an unrecognised interval code gives 0.
        /// </summary>
        public Int32 Period
        {
            get
            {
                switch ((Type3DataLoggerPeriod)m_intervalcode)
                {
                    case Type3DataLoggerPeriod.Period_1MS: return 1;
                    case Type3DataLoggerPeriod.Period_2MS: return 2;
                    case Type3DataLoggerPeriod.Period_4MS: return 4;
                    case Type3DataLoggerPeriod.Period_5MS: return 5;
                    case Type3DataLoggerPeriod.Period_10MS: return 10;
                    case Type3DataLoggerPeriod.Period_20MS: return 20;
                    case Type3DataLoggerPeriod.Period_25MS: return 25;
                    case Type3DataLoggerPeriod.Period_50MS: return 50;
                    case Type3DataLoggerPeriod.Period_100MS: return 100;
                    case Type3DataLoggerPeriod.Period_200MS: return 200;
                    case Type3DataLoggerPeriod.Period_250MS: return 250;
                    case Type3DataLoggerPeriod.Period_500MS: return 500;
                    case Type3DataLoggerPeriod.Period_1S: return 1000;
                    case Type3DataLoggerPeriod.Period_2S: return 2000;
                    case Type3DataLoggerPeriod.Period_4S: return 4000;
                    case Type3DataLoggerPeriod.Period_5S: return 5000;
                    case Type3DataLoggerPeriod.Period_10S: return 10000;
                    case Type3DataLoggerPeriod.Period_15S: return 15000;
                    case Type3DataLoggerPeriod.Period_20S: return 20000;
                    case Type3DataLoggerPeriod.Period_30S: return 30000;
                    case Type3DataLoggerPeriod.Period_1M: return 60000;
                    case Type3DataLoggerPeriod.Period_2M: return 2 * 60000;
                    case Type3DataLoggerPeriod.Period_4M: return 4 * 60000;
                    case Type3DataLoggerPeriod.Period_5M: return 5 * 60000;
                    case Type3DataLoggerPeriod.Period_10M: return 10 * 60000;
                    case Type3DataLoggerPeriod.Period_15M: return 15 * 60000;
                    case Type3DataLoggerPeriod.Period_20M: return 20 * 60000;
                    case Type3DataLoggerPeriod.Period_30M: return 30 * 60000;
                    case Type3DataLoggerPeriod.Period_1H: return 60 * 60000;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// For plain channels this is bytes 1–2 of the record. For a bitfield, byte 2 becomes an
        /// offset from BitfieldBaseAddress and byte 1 becomes the Mask. Example: record 20 04 12 xx
        /// gives m_address 0x1204, Address 0xfd12 and Mask 0x04.
        /// </summary>
        public UInt16 Address
        {
            get
            {
                if (IsBitfield == false)
                {
                    return (UInt16)(m_address & 0xffff);
                }
                return (UInt16)(BitfieldBaseAddress + ((m_address & 0xff00) >> 8));
            }
        }
        /// <summary>
        /// Taken from bits 17–16 of m_address, which come from the low two bits of the type code,
        /// so it is always 0–3.
        /// </summary>
        public UInt16 Segment
        {
            get
            {
                return (UInt16)(m_address >> 16);
            }
        }
        public UInt32 Mask
        {
            get
            {
                if (IsBitfield == false)
                {
                    return 0xffffffff;
                }
                return (m_address & 0xffu);
            }
        }
        /// <summary>
        /// Only Data_8bit_Field counts as a bitfield; Data_16bit_Field channels use the plain
        /// address and a full mask.
        /// </summary>
        public Boolean IsBitfield
        {
            get
            {
                if (DataType != Type3LoggerChannelType.Data_8bit_Field)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Bytes stored per sample. The Top16Only types store 2 bytes, and ReadData shifts them
        /// back up to full width.
        /// </summary>
        public Int32 DataSize
        {
            get
            {
                switch (DataType)
                {
                    case Type3LoggerChannelType.Data_8bit:
                    case Type3LoggerChannelType.Data_8bit_Field: 
                        return 1;
                    case Type3LoggerChannelType.Data_16bit:
                    case Type3LoggerChannelType.Data_16bit_Field:
                    case Type3LoggerChannelType.Data_24bit_Top16Only:
                    case Type3LoggerChannelType.Data_32bit_Top16Only: 
                        return 2;
                    case Type3LoggerChannelType.Data_24bit: 
                        return 3;
                    case Type3LoggerChannelType.Data_32bit: 
                        return 4;
                    default: return 0;
                }
            }
        }

        protected Type3LoggerChannel()
        {
        }

        /// <summary>
        /// Returns null for null data, for a record that would run past the end, or for an empty
        /// slot (first byte 0xff).
        /// </summary>
        public static Type3LoggerChannel ReadRecord(Byte[] data, Int32 offset)
        {
            if (data == null)
            {
                return null;
            }
            if (offset + 4 > data.Length)
            {
                return null;
            }
            if (data[offset] == 0xff)
            {
                return null;
            }
            Type3LoggerChannel ch = new Type3LoggerChannel();
            ch.m_typecode = data[offset];
            // Segment bits go to bits 17–16, byte 1 is the low address byte and byte 2 the high.
            // Example: 41 34 12 xx gives 0x11234.
            ch.m_address = (UInt32)((data[offset] & 0x03) << 16) + (UInt32)(data[offset + 1]) + (UInt32)(data[offset + 2] << 8);
            ch.m_intervalcode = data[offset + 3];
            return ch;
        }

        /// <summary>
        /// Reads DataSize bytes little-endian by looping from the highest index down, so
        /// data[offset] ends up least significant: 34 12 gives 0x1234. Null data, too few bytes, or
        /// a DataSize of 0 all return 0, which cannot be told apart from a real zero.
        /// </summary>
        public UInt32 ReadData(Byte[] data, Int32 offset)
        {
            if (data == null)
            {
                return 0;
            }
            Int32 ds = DataSize;
            if (offset + ds > data.Length)
            {
                return 0;
            }
            UInt32 val = 0;
            for (Int32 i = ds - 1; i >= 0; i--)
            {
                val <<= 8;
                val += data[offset + i];
            }
            switch (DataType)
            {
                // Top16Only samples are shifted back to their stored width: a 24-bit top-16 sample
                // of 0x1234 becomes 0x123400.
                case Type3LoggerChannelType.Data_24bit_Top16Only: val <<= 8; break;
                case Type3LoggerChannelType.Data_32bit_Top16Only: val <<= 16; break;
            }

            return val;
        }

    }

    /// <summary>
    /// A run of files from one session, immutable after construction. EndFileDateTime acts as the
    /// start of the last file, because the per-file duration is the gap divided by NumberFiles − 1.
    /// </summary>
    public class Type3LoggerSpan
    {
        public UInt32 StartFile { get; protected set; }
        public UInt32 EndFile { get; protected set; }
        public UInt32 NumberFiles { get; protected set; }
        public UInt32 Session { get; protected set; }
        public Int32 Revision { get; protected set; }
        public Type3LoggerFileStartEvent StartEvent { get; protected set; }

        public String StartEventText { get; protected set; }
        public DateTime StartDateTime { get; protected set; }
        public String StartDateString
        {
            get
            {
                return StartDateTime.ToString("MMM dd yyyy");
            }
        }
        public String StartTimeString
        {
            get
            {
                return StartDateTime.ToShortTimeString();
            }
        }
        public DateTime EndFileDateTime { get; protected set; }
        /// <summary>
        /// Per-file duration times NumberFiles, so the last file is assumed to last as long as the
        /// others. Example: 10:00 to 10:30 over 4 files gives 10 min per file, 40 min in total, and
        /// an estimated end of 10:40.
        /// </summary>
        public TimeSpan EstimatedDuration
        {
            get
            {
                return TimeSpan.FromTicks(EstimatedDurationPerFile.Ticks * NumberFiles);
            }
        }
        public String EstimatedDurationString
        {
            get
            {
                TimeSpan ts = EstimatedDuration;
                // A span of 0 or 1 files has a per-file duration of zero and so shows "-".
                if (ts.TotalMilliseconds == 0)
                {
                    return "-";
                }
                // Hours are only the 0–23 remainder, so the days must be shown separately once
                // they are non-zero.
                if (ts.Days > 0)
                {
                    return String.Format("{0}d {1}h {2}m {3}s", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
                return String.Format("{0}h {1}m {2}s", ts.Hours, ts.Minutes, ts.Seconds);
            }
        }
        public TimeSpan EstimatedDurationPerFile
        {
            get
            {
                if (NumberFiles == 0)
                {
                    return TimeSpan.Zero;
                }
                Double total = (EndFileDateTime - StartDateTime).TotalMilliseconds;
                if (NumberFiles > 1)
                {
                    return TimeSpan.FromMilliseconds(total / (NumberFiles - 1));
                }
                return TimeSpan.Zero;
            }
        }
        public DateTime EstimatedEndDateTime
        {
            get
            {
                Double perfile = EstimatedDurationPerFile.TotalMilliseconds;
                return StartDateTime + TimeSpan.FromMilliseconds(perfile * NumberFiles);
            }
        }
        /// <summary>
        /// 64 KiB per file. The uint operand promotes the product to long, so 10 files give 655360.
        /// </summary>
        public Int64 Size
        {
            get
            {
                return 64 * 1024 * NumberFiles;
            }
        }
        public String SizeString
        {
            get
            {
                return StringUtility.DataAmountToString(Size);
            }
        }
        public String StartDateTimeString
        {
            get
            {
                return StartDateTime.ToString("yyyy MMM dd  HH:mm");
            }
        }
        public String EstimatedEndDateTimeString
        {
            get
            {
                return EstimatedEndDateTime.ToString("yyyy MMM dd  HH:mm");
            }
        }
        /// <summary>
        /// Built from a yyyyMMdd-HHmmss timestamp, "S" plus the session number, and the start event
        /// text.
        /// </summary>
        public String BaseFilename
        {
            get
            {
                return String.Format("{0}-S{1}-{2}.csv", StartDateTime.ToString("yyyyMMdd-HHmmss"), Session.ToString(), StartEventText);
            }
        }
        public String SessionOnlyFilename
        {
            get
            {
                return String.Format("S{0}-{1}.csv", Session.ToString(), StartEventText);
            }
        }

        public Type3LoggerSpan(UInt32 startfile, UInt32 endfile, UInt32 nfiles, UInt32 session, Int32 revision, Type3LoggerFileStartEvent startevent, String starteventtext, DateTime startdatetime, DateTime enddatetime)
        {
            this.StartFile = startfile;
            this.EndFile = endfile;
            this.NumberFiles = nfiles;
            this.Session = session;
            this.Revision = revision;
            this.StartEvent = startevent;
            this.StartDateTime = startdatetime;
            this.EndFileDateTime = enddatetime;
            this.StartEventText = starteventtext;
        }

        /// <summary>
        /// Both ends are inclusive, and the upper bound is the estimated end rather than
        /// EndFileDateTime.
        /// </summary>
        public Boolean IncludesDateTime(DateTime val)
        {
            if ((val < StartDateTime) || (val > EstimatedEndDateTime))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overlap test: false only when the whole range lies before the start or the whole range
        /// lies after the estimated end, so a range enclosing the span counts as included.
        /// </summary>
        public Boolean IncludesDateTimeRange(DateTime start, DateTime end)
        {
            if (((start < StartDateTime) && (end < StartDateTime)) || ((start > EstimatedEndDateTime) && (end > EstimatedEndDateTime)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear interpolation between the first and last file start. Example: files 100–103 from
        /// 10:00 to 10:30 at 10:17 give fraction 0.567 × 3 = 1.7, floored to 1, so file 101. Any
        /// time after EndFileDateTime, including the last file's estimated tail, returns EndFile.
        /// </summary>
        public UInt32 GetFileIncludingDateTime(DateTime val)
        {
            if (NumberFiles < 2)
            {
                return StartFile;
            }
            if (val < StartDateTime)
            {
                return StartFile;
            }
            if (val > EndFileDateTime)
            {
                return EndFile;
            }
            Double totalspantime = (EndFileDateTime - StartDateTime).TotalMilliseconds;
            Double valspantime = (val - StartDateTime).TotalMilliseconds;
            Double fraction = valspantime / totalspantime;
            UInt32 retfile = StartFile + (UInt32)Math.Floor(fraction * (NumberFiles - 1));
            // The clamp matters when EndFile is less than StartFile + NumberFiles − 1, since the
            // interpolation itself stays within that bound.
            if (retfile > EndFile)
            {
                retfile = EndFile;
            }
            return retfile;
        }
    }

    public class Type3LoggerSpanList : LinkedList<Type3LoggerSpan>
    {
        public Type3LoggerSpanList()
            : base()
        {
        }

        public Type3LoggerSpanList(IEnumerable<Type3LoggerSpan> list)
            : base(list)
        {
        }

        /// <summary>
        /// The list may be in any order: the result is the earliest StartDateTime and the latest
        /// EstimatedEndDateTime over all spans. An empty list throws.
        /// </summary>
        public void GetEstimatedDateTimeRange(out DateTime start, out DateTime end)
        {
            if (Count < 1)
            {
                throw new ArgumentNullException("Span list cannot be empty.");
            }
            start = First.Value.StartDateTime;
            end = Last.Value.EstimatedEndDateTime;
            for (LinkedListNode<Type3LoggerSpan> n = First; n != null; n = n.Next)
            {
                if(n.Value.StartDateTime < start)
                {
                    start = n.Value.StartDateTime;
                }
                if(n.Value.EstimatedEndDateTime > end)
                {
                    end = n.Value.EstimatedEndDateTime;
                }
            }
        }

        /// <summary>
        /// Sums, over spans overlapping the range, the inclusive count of files from the one
        /// holding start to the one holding end. Example: files 100–103 from 10:00 to 10:30 with a
        /// range of 10:05 to 10:25 give files 100 to 102, so 3.
        /// </summary>
        public UInt32 GetNumberOfFilesInRange(DateTime start, DateTime end)
        {
            UInt32 sum = 0;
            for (LinkedListNode<Type3LoggerSpan> n = First; n != null; n = n.Next)
            {
                if (n.Value.IncludesDateTimeRange(start, end))
                {
                    UInt32 startfile = n.Value.GetFileIncludingDateTime(start);
                    UInt32 endfile = n.Value.GetFileIncludingDateTime(end);
                    UInt32 numinspan = endfile - startfile + 1;
                    sum += numinspan;
                }
            }
            return sum;
        }

    }

}
