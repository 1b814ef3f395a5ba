/*
 * Decodes a raw byte dump from the onboard logger into report output, and holds the enums, small
 * event and frame containers, a packed date/time reader, sample-interval tables and a status-code
 * mapper that go with it. Decode walks the bytes one record at a time, switching on the marker
 * byte. Tick-count records set the running tick, event records reset the clock from a packed
 * date/time, and even/odd data frames carry one value for each channel due at the current tick.
 * Whether a channel is due comes from IsChannelDue, which checks the tick against the interval
 * table chosen by the base interval. getminimumtickinterval fixes the tick step, and
 * getNextTickCount advances to the next tick at which any channel is due.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.Logging.Onboard
{
    public static class Type3LoggerData
    {
        /// <summary>
        /// Tells the caller why Decode stopped. Done also covers a record cut off by the end index,
        /// and NoData covers a null report, a null or empty channel list and reversed indices.
        /// </summary>
        public enum DecodeResult
        {
            Done = 0,

            None = 1,

            NoData = 2,

            TickCountFrameNoPadding = 3,

            StandardResumeNotSupported = 4,

            InvalidDateTime = 5,

            UnhandledFrameType = 6,

            DataFramesOutOfSync = 7,

            InvalidMinimumTickInterval = 8,

            FrameExpected = 9,

            DataFrameNoPadding = 10,

            FileNotOpened = 11,

            InvalidHeader = 12,

            FileSizeInvalid = 13,
        }

        /// <summary>
        /// Byte values that open each record. Decode switches on the byte at the current index, and
        /// any value it does not handle, including Padding, EndOfData and 0xFF, ends the walk.
        /// </summary>
        public enum FrameMarker : byte
        {
            EvenFrame = 0x5A,

            OddFrame = 0xA5,

            Padding = 0x66,

            Resume = 0x33,

            ExtendedResume = 0x88,

            Event = 0xCC,

            TickCount = 0x44,

            EndOfData = 0xEE
        }

        public enum EventType
        {
            None = 0,

            Data = 1,

            Resume = 2,

            Error = 3
        }

        public class Event
        {
            public EventType Type { get; protected set; }
            public uint Data { get; protected set; }

            public Event(EventType type, uint data)
            {
                Type = type;
                Data = data;
            }
        }

        /// <summary>
        /// Holds a time and an address, with events appended in call order by the Add methods; each
        /// Add method returns the event it created.
        /// </summary>
        public class Frame
        {
            public DateTime Time { get; protected set; }
            public uint Address { get; protected set; }
            public System.Collections.Generic.LinkedList<Event> Events { get; protected set; }

            public Frame(DateTime time, uint address)
            {
                Time = time;
                Address = address;

                Events = new System.Collections.Generic.LinkedList<Event>();
            }

            public Event AddResumeEvent(byte data)
            {
                Event ev = new Event(EventType.Resume, data);
                Events.AddLast(ev);
                return ev;
            }

            public Event AddDataEvent(uint data)
            {
                Event ev = new Event(EventType.Data, data);
                Events.AddLast(ev);
                return ev;
            }

            public Event AddErrorEvent(DecodeResult errortype)
            {
                Event ev = new Event(EventType.Data, (uint)errortype);
                Events.AddLast(ev);
                return ev;
            }
        }

        /// <summary>
        /// Ordered list of frames. Each Add method builds a frame at the given time and address,
        /// optionally with one starting event, and appends it.
        /// </summary>
        public class FrameSet
        {
            public System.Collections.Generic.LinkedList<Frame> Frames { get; protected set; }

            public FrameSet()
            {
                Frames = new System.Collections.Generic.LinkedList<Frame>();
            }

            public Frame AddResumeFrame(DateTime time, uint address, byte data)
            {
                Frame f = new Frame(time, address);
                f.AddResumeEvent(data);
                Frames.AddLast(f);
                return f;
            }

            public Frame AddDataFrame(DateTime time, uint address)
            {
                Frame f = new Frame(time, address);
                Frames.AddLast(f);
                return f;
            }

            public Frame AddErrorFrame(DateTime time, uint address, DecodeResult errortype)
            {
                Frame f = new Frame(time, address);
                f.AddErrorEvent(errortype);
                Frames.AddLast(f);
                return f;
            }
        }

        /// <summary>
        /// Ticks between samples for each period index. IsChannelDue uses the period cast to int as
        /// the index, so valid indices run from 0 to 28, and a channel is due when the tick count
        /// is a multiple of the entry. Example: index 7 gives 10, so ticks 10 and 20 are due and 15
        /// is not.
        /// </summary>
        private readonly static ushort[] m_5msintervaltable = new ushort[]
        {
            1,
            1,
            1,
            1,
            2,
            4,
            5,
            10,
            20,
            40,
            50,
            100,
            200,
            400,
            800,
            1000,
            2000,
            3000,
            4000,
            6000,
            12000,
            24000,
            48000,
            60000,
            65535,
            65535,
            65535,
            65535,
            65535
        };

        /// <summary>
        /// Used by IsChannelDue for every base interval other than 5. At index 7 it gives 5, so a
        /// channel with that period is due on every fifth tick.
        /// </summary>
        private readonly static ushort[] m_10msintervaltable = new ushort[]
        {
            1,
            1,
            1,
            1,
            1,
            2,
            3,
            5,
            10,
            20,
            25,
            50,
            100,
            200,
            400,
            500,
            1000,
            1500,
            2000,
            3000,
            6000,
            12000,
            24000,
            30000,
            60000,
            65535,
            65535,
            65535,
            65535
        };

        /// <summary>
        /// Reads six bytes at offset as three little-endian 16-bit words. Bytes 0-1 hold the year
        /// in bits 15-4 and the month in bits 3-0. Bytes 4-5 hold the day (5 bits), hour (5 bits)
        /// and minute (6 bits). Bytes 2-3 hold the second (6 bits) and the millisecond (10 bits).
        /// Returns null for null data, for fewer than six bytes from offset, or for year 0; every
        /// other out-of-range field is clamped rather than rejected.
        /// </summary>
        public static DateTime? GetDateTimeFromBytes(byte[] data, int offset)
        {
            if (data == null)
            {
                return null;
            }

            if (offset + 6 > data.Length)
            {
                return null;
            }

            UInt16 packed0 = data[offset + 1];
            packed0 = (UInt16)(packed0 << 8);
            packed0 |= data[offset + 0];

            UInt16 packed1 = data[offset + 5];
            packed1 = (UInt16)(packed1 << 8);
            packed1 |= data[offset + 4];

            UInt16 packed2 = data[offset + 3];
            packed2 = (UInt16)(packed2 << 8);
            packed2 |= data[offset + 2];

            UInt16 year = (UInt16)((packed0 & 0xFFF0) >> 4);
            Byte month = (Byte)((packed0 & 0x000F));
            Byte day = (Byte)((packed1 & 0xF800) >> 11);
            Byte hour = (Byte)((packed1 & 0x07C0) >> 6);
            Byte minute = (Byte)((packed1 & 0x003F));
            Byte second = (Byte)((packed2 & 0xFC00) >> 10);
            UInt16 millisecond = (UInt16)((packed2 & 0x03FF));

            // Year 0 cannot build a DateTime, so it is the one field rejected outright. The 12-bit
            // year tops out at 4095, which is inside DateTime's range.
            if (year < 1)
            {
                return null;
            }

            if (month < 1)
            {
                month = 1;
            }

            if (month > 12)
            {
                month = 12;
            }

            if (day < 1)
            {
                day = 1;
            }

            // The day is clamped after the month, so the limit matches the clamped month. For
            // example, day 31 in month 2 of 2023 becomes 28, and day 30 in a leap-year February
            // becomes 29.
            byte maxdaysinmonth = (Byte)DateTime.DaysInMonth(year, month);

            if (day > maxdaysinmonth)
            {
                day = maxdaysinmonth;
            }

            // Hour has 5 bits and can reach 31, minute and second can reach 63, and millisecond
            // can reach 1023. Each is pulled down to its largest valid value.
            if (hour > 23)
            {
                hour = 23;
            }

            if (minute > 59)
            {
                minute = 59;
            }

            if (second > 59)
            {
                second = 59;
            }

            if (millisecond > 999)
            {
                millisecond = 999;
            }

            if (month < 1 || month > 12 || day < 1 || day > 31 ||
                hour > 23 || minute > 59 || second > 59 || millisecond > 999)
            {
                return null;
            }

            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Decides whether a channel with the given period index takes part at this tick. Frame
        /// count 0 makes every channel due. Otherwise the channel is due when tickcount is a
        /// multiple of its table entry: with entry 4, tick 12 is due and tick 14 is not.
        /// </summary>
        public static bool IsChannelDue(Type3DataLoggerPeriod period, UInt32 tickcount, UInt16 framecount,
                                        int baseinterval)
        {
            if (framecount == 0)
            {
                return true; // Always return the first data frame.
            }

            // Only a base interval of exactly 5 selects the first table; any other value,
            // including 0, uses the second.
            ushort[] intervaltable = baseinterval == 5 ? m_5msintervaltable : m_10msintervaltable;

            if ((tickcount % intervaltable[(int)period]) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works out the tick step used to align and advance the tick count. It takes the smallest
        /// channel Period, then the smallest GCD of that minimum with each channel's Period, and
        /// divides the result by the base interval using integer division. Example: periods 20 and
        /// 50 with base 10 give a minimum of 20, GCDs of 20 and 10, and a result of 10/10 = 1. It
        /// returns 0 for a null or empty list, or when that GCD is smaller than the base interval;
        /// Decode rejects 0.
        /// </summary>
        private static UInt32 getminimumtickinterval(int baseinterval,
                                                     LinkedList<Type3LoggerChannel> channels)
        {
            if (channels == null)
            {
                return 0;
            }

            if (channels.Count == 0)
            {
                return 0;
            }

            LinkedListNode<Type3LoggerChannel> node;

            int minimumperiod = int.MaxValue;

            node = channels.First;

            while (node != null)
            {
                minimumperiod = Math.Min(minimumperiod,
                                         node.Value.Period);
                node = node.Next;
            }

            if (minimumperiod == int.MaxValue)
            {
                return 0;
            }

            UInt64 greatestcommondivisor = UInt64.MaxValue;

            node = channels.First;

            while (node != null)
            {
                greatestcommondivisor = Math.Min(Maths.GCD((UInt64)minimumperiod,
                                                           (UInt64)node.Value.Period),
                                                           greatestcommondivisor);

                node = node.Next;
            }

            return (UInt32)((UInt32)greatestcommondivisor/baseinterval);
        }

        /// <summary>
        /// Moves count forward by mininterval at least once and stops at the first count where some
        /// channel is due for framecount. Example: with step 1, count 8 and channels due every 4
        /// ticks, it tries 9, 10 and 11 and returns 12. With framecount 0 the first step always
        /// returns.
        /// </summary>
        private static UInt32 getNextTickCount(LinkedList<Type3LoggerChannel> channels,
                                               UInt32 count, UInt32 mininterval,
                                               UInt16 framecount, Int32 baseinterval)
        {
            bool foundchannel = false;

            while (!foundchannel)
            {
                count += mininterval;

                LinkedListNode<Type3LoggerChannel> node = channels.First;

                while (node != null && !foundchannel)
                {
                    if (IsChannelDue(node.Value.PeriodType, count, framecount, baseinterval))
                    {
                        foundchannel = true;
                    }

                    node = node.Next;
                }
            }

            return count;
        }

        /// <summary>
        /// Walks data from startindex to endindex inclusive, one record per pass. For each data
        /// frame it sends the channel values, then a row stamped with the running time and byte
        /// address, to the report. The address is used only in output and moves with the index. A
        /// record that would run past endindex ends the walk with Done.
        /// </summary>
        public static DecodeResult Decode(byte[] data, UInt16 startindex, UInt16 endindex,
                                         UInt64 startaddress, DateTime startdatetime,
                                         Int32 baseinterval,
                                         LinkedList<Type3LoggerChannel> channels,
                                         Type3CSVReportGenerator report)
        {
            // With no report there is nowhere to write, so this returns before any error message
            // is attempted.
            if (report == null)
            {
                return DecodeResult.NoData;
            }

            if (channels == null)
            {
                report.WriteEvent("ERR: NO CHANNELS (Null List) TO DECODE", true);

                return DecodeResult.NoData;
            }

            if (channels.Count < 1)
            {
                report.WriteEvent("ERR: NO CHANNELS (Empty List) TO DECODE", true);

                return DecodeResult.NoData;
            }

            if (endindex < startindex)
            {
                report.WriteEvent("ERR: INVALID INDICES", true);

                return DecodeResult.NoData;
            }

            UInt32 minimumtickinterval = getminimumtickinterval(baseinterval, channels);

            if (minimumtickinterval == 0)
            {
                report.WriteEvent("ERR: INVALID MINIMUM TICK INTERVAL", true);

                return DecodeResult.InvalidMinimumTickInterval;
            }

            // tickframecount starts at 0, so the first data frame must use the even marker and
            // carries every channel.
            UInt32 tickcount = 0;
            UInt16 tickframecount = 0;
            UInt16 index = startindex;
            DateTime time = startdatetime;
            UInt64 address = startaddress;

            // Set once any channel value is sent. It decides between Done and NoData when an
            // unknown marker stops the walk.
            bool hasdecodedchannels = false;

            while (index <= endindex)
            {
                UInt16 framelength = 0;

                FrameMarker frametype = (FrameMarker)data[index];

                switch (frametype)
                {
                    case FrameMarker.TickCount:
                    {
                        framelength = 1 + 4 + 1; // Frame marker, tick-count, padding.

                        // The sum is computed in int, so it cannot wrap. The walk ends as Done
                        // unless index + framelength is at most endindex.
                        if (index + framelength > endindex)
                        {
                            return DecodeResult.Done;
                        }

                        // The tick count is little-endian across bytes 1 to 4.
                        tickcount = data[index + 1];
                        tickcount += (UInt32)data[index + 2] << 8;
                        tickcount += (UInt32)data[index + 3] << 16;
                        tickcount += (UInt32)data[index + 4] << 24;

                        if (data[index + 5] != (Byte)FrameMarker.Padding)
                        {
                            report.WriteEvent(String.Format("ERR@{0:X}: " +
                                    "NO PADDING ON TICK-COUNT WRITE FRAME", address), true);

                            return DecodeResult.TickCountFrameNoPadding;
                        }

                        // Rounds the loaded tick up to the next multiple of the tick step and
                        // moves time forward by the skipped ticks times the base interval, in
                        // milliseconds. Example: tick 7, step 4 and base 10 give a difference of
                        // 1, tick 8 and time +10 ms.
                        if ((tickcount % minimumtickinterval) != 0)
                        {
                            UInt32 tickdifference = (minimumtickinterval -
                                                        (tickcount % minimumtickinterval));

                            tickcount += tickdifference;

                            time = time.AddMilliseconds(baseinterval*tickdifference);
                        }
                    }
                    break;

                    case FrameMarker.Resume:
                    {
                        report.WriteEvent(String.Format("ERR@{0:X}: " +
                            "STANDARD RESUME EVENTS NOT SUPPORTED FOR THIS LOGGER TYPE", address), true);

                        return DecodeResult.StandardResumeNotSupported;
                    }

                    // Both markers share an eight-byte layout: the marker, six packed date/time
                    // bytes read from index + 1, and one trailing byte. The decoded time replaces
                    // the running time, so later rows continue from it.
                    case FrameMarker.ExtendedResume:
                    case FrameMarker.Event:
                    {
                        framelength = 1 + 6 + 1; // start sync, 6 bytes, 1 byte padding.

                        if (index + framelength > endindex)
                        {
                            return DecodeResult.Done;
                        }

                        DateTime? datetime = GetDateTimeFromBytes(data,
                                                                  (int)index + 1);

                        if (!datetime.HasValue)
                        {
                            report.WriteEvent(String.Format("ERR@{0:X}: INVALID DATE/TIME", address), true);

                            return DecodeResult.InvalidDateTime;
                        }

                        time = datetime.Value;

                        report.WriteEvent("SUSPEND/RESUME", false);
                    }
                    break;

                    case FrameMarker.EvenFrame:
                    case FrameMarker.OddFrame:
                    {
                        // This first pass only sizes the frame. It sums the DataSize of each
                        // channel due at this tick and frame count, so the size matches the
                        // channels read below.
                        LinkedListNode<Type3LoggerChannel> node = channels.First;

                        while (node != null)
                        {
                            if (IsChannelDue(node.Value.PeriodType,
                                             tickcount, tickframecount, baseinterval))
                            {
                                framelength += (UInt16)node.Value.DataSize;
                            }

                            node = node.Next;
                        }

                        if (framelength == 0)
                        {
                            report.WriteEvent(String.Format("ERR@{0:X}: " +
                                "FRAME EXPECTED BUT NONE FOUND", address), true);

                            return DecodeResult.FrameExpected;
                        }

                        // The cast to UInt16 catches a frame end that would wrap the 16-bit index,
                        // and that case is treated as the end of data.
                        if ((UInt16)(index + framelength) < index)
                        {
                            return DecodeResult.Done;
                        }

                        // Data frames alternate markers by frame count: even counts need EvenFrame
                        // and odd counts need OddFrame. A missing or extra frame therefore shows
                        // up as out of sync.
                        if (tickframecount%2 == 0)
                        {
                            if (frametype != FrameMarker.EvenFrame)
                            {
                                report.WriteEvent(String.Format("ERR@{0:X}: " +
                                    "DATA-FRAME OUT OF SYNC", address), true);

                                return DecodeResult.DataFramesOutOfSync;
                            }
                        }
                        else
                        {
                            if (frametype != FrameMarker.OddFrame)
                            {
                                report.WriteEvent(String.Format("ERR@{0:X}: " +
                                    "DATA-FRAME OUT OF SYNC", address), true);

                                return DecodeResult.DataFramesOutOfSync;
                            }
                        }

                        // Data is read from index + 1, so this extra byte makes framelength span
                        // from the marker to the last data byte. For due sizes 2 and 4 that is 7,
                        // which is odd, so one padding byte brings it to 8.
                        framelength += 1; // End sync.

                        bool havepadding = false;

                        if ((framelength%2) != 0)
                        {
                            havepadding = true;

                            framelength += 1; // Padding.
                        }

                        if (index + framelength > endindex)
                        {
                            return DecodeResult.Done;
                        }

                        // Check we haven't hit a 0xFF (abrupt end).

                        if (index + framelength < endindex)
                        {
                            Byte checkframemarker = data[index + framelength];

                            if (checkframemarker == 0xFF || checkframemarker == 0)
                            {
                                // We still need to decode this packet, whatever marker is at the end, as our estimate of the file size may
                                //  not be representative of the true used size.
                                //  Only exit on an 0xFF, if we have found the same marker before padding this could be the end of
                                //  file marker so bail out before trying to decode.

                                if (checkframemarker == data[index + framelength - 1])
                                {
                                    return DecodeResult.Done;
                                }
                            }
                        }

                        int decodeidx = 0;
                        // The offset from the marker to the next channel's bytes, starting at 1.
                        // After the loop it points at the padding byte.
                        int channelcounter = 1;

                        node = channels.First;

                        while (node != null)
                        {
                            if (IsChannelDue(node.Value.PeriodType,
                                             tickcount, tickframecount, baseinterval))
                            {
                                int datasize = node.Value.DataSize;

                                // Channels are read in list order, packed back to back. ReadData
                                // gets the whole buffer and the start position, and the value goes
                                // to the report under the channel's segment, address and mode.
                                report.SetChannelData(node.Value.Segment,
                                                      node.Value.Address,
                                                      node.Value.ReadData(data, index+channelcounter), node.Value.Mode);

                                hasdecodedchannels = true;

                                channelcounter += datasize;
                            }

                            node = node.Next;

                            decodeidx += 1;
                        }

                        if (havepadding)
                        {
                            // If the padding byte is not FrameMarker.Padding, decoding stops with
                            // DataFrameNoPadding before any row is written for this frame.
                            if (data[index + channelcounter] != (Byte)FrameMarker.Padding)
                            {
                                report.WriteEvent(String.Format("ERR@{0:X}: DATA FRAME NO PADDING", address), true);

                                return DecodeResult.DataFrameNoPadding;
                            }
                        }

                        // Writes one row per data frame, stamped with the time as it stood before
                        // this frame advances it.
                        report.WriteRow(time, address);

                        // Update the tickcount.

                        UInt32 presendtickcount = tickcount;

                        // The frame count is bumped before the next tick is searched, so
                        // getNextTickCount judges which channels are due in the following frame.
                        ++tickframecount;

                        tickcount = getNextTickCount(channels,
                                                     tickcount, minimumtickinterval,
                                                     tickframecount, baseinterval);

                        // Time moves by the ticks skipped times the base interval, in
                        // milliseconds. For example, a step from tick 8 to 12 with base 10 adds 40
                        // ms.
                        time = time.AddMilliseconds((tickcount - presendtickcount)*baseinterval);
                    }
                    break;

                    // Reaching here after any data frame has been decoded counts as a normal end.
                    default:
                        if (hasdecodedchannels)
                            return DecodeResult.Done;

                        return DecodeResult.NoData;
                }

                // A case that left framelength at zero would leave index unchanged and loop on the
                // same byte, so the walk stops here instead.
                if (framelength == 0)
                {
                    report.WriteEvent(String.Format("ERR@{0:X}: UNHANDLED FRAME TYPE", address), true);

                    return DecodeResult.UnhandledFrameType; // An unhandled frame type encountered.
                }

                // index and address advance by the same count, which keeps the address in messages
                // and rows aligned with the byte position.
                index += framelength;
                address += framelength;
            }

            return DecodeResult.Done;
        }

        /// <summary>
        /// Maps a raw status code to a general status. Codes 1 and 3 to 7 map to Error; 2, 8, 9, 11
        /// and 12 to Initializing; 13 to 16 to one state each; and 0, 10 or any other value to
        /// None.
        /// </summary>
        public static DataLoggerStatus GetGeneralStatusFromSDCardStatus(byte code)
        {
            switch (code)
            {
                case 0:
                {
                    return DataLoggerStatus.None;
                }

                case 1:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                {
                    return DataLoggerStatus.Error;
                }

                case 2:
                case 8:
                case 9:
                case 11:
                case 12:
                {
                    return DataLoggerStatus.Initializing;
                }

                case 13:
                {
                    return DataLoggerStatus.Idle;
                }

                case 14:
                {
                    return DataLoggerStatus.Suspended;
                }

                case 15:
                {
                    return DataLoggerStatus.Logging;
                }

                case 16:
                {
                    return DataLoggerStatus.Erasing;
                }

                default:
                    return DataLoggerStatus.None;
            }
        }
    }
}
