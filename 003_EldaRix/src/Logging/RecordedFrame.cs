/*
 * Holds one time-stamped frame of recorded events and reads and writes it in the binary log
 * layout. The layout is a 4-byte time, a 2-byte address, the events, then an end-of-frame key
 * whose index is the event count masked to 10 bits. A frame is either filled from a stream by
 * Deserialize or built live by the New* methods, which look up definitions in the owning timeline
 * by key or channel index. Between BeginWriting and EndWriting, each new event is also written to
 * the stream as soon as it is added, instead of the whole frame being written by Serialize.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace EldaRix.Logging
{
    public class RecordedFrame
    {
        #region Properties

        public RecordedDataSpan Parent { get; protected set; }
        /// <summary>
        /// Reaches the timeline through the data span, so Parent must be set by the constructor or
        /// PostRead before any lookup.
        /// </summary>
        public RecordedTimeline Timeline { get { return Parent.Parent; } }

        public uint Time { get; protected set; }
        public ushort Address { get; protected set; }

        public LinkedList<RecordedEvent> Data { get; protected set; }
        /// <summary>
        /// Each call returns a new list holding only the ChannelData events, in frame order.
        /// </summary>
        public LinkedList<RecordedEvent> ChannelDataEvents
        {
            get
            {
                var sublist = Data.Cast<RecordedEvent>().Where(e => e.EventType == RecordedEventType.ChannelData);
                return (sublist == null) ? null : new LinkedList<RecordedEvent>(sublist);
            }
        }

		/// <summary>
		/// A frame with one 8-bit event has m_datasize 3, so it totals 4 + 3 + 2 + 2 = 11.
		/// </summary>
		public long TotalStoredSize { get { return 4 + m_datasize + 2 + 2; } }	// Time, data, terminator, address.

        public bool IsWriting { get { return (m_serializer != null) ? true : false; } }

        #endregion

        #region Construction

        public RecordedFrame(RecordedDataSpan parent, uint time, ushort address)
        {
            if (parent == null)
                throw new Exception("RecordedFrame() - Cannot have null timeline.");

            Parent = parent;
            Time = time;
            Data = new LinkedList<RecordedEvent>();
            Address = address;
        }

        public void PostRead(RecordedDataSpan parent) { Parent = parent; }

        public bool Serialize(BinaryWriter bw)
        {
            if (bw == null)
                return false;
            bw.Write(Time);
            bw.Write(Address);
            for(var node = Data.First; node!= null; node = node.Next)
                node.Value.Serialize(bw);
			writeendofframe(bw);
            return true;
        }

		protected void writeendofframe(BinaryWriter bw)
		{
            // 3 events give an end-of-frame index of 3, and 1030 events give 6, since only 10 bits
            // fit.
            RecordedEndOfFrameEvent eof = new RecordedEndOfFrameEvent((ushort)(Data.Count & 1023));
            eof.Serialize(bw);
		}

		/// <summary>
		/// streamvalid separates a clean end from a broken stream. If reading the time or address
		/// throws, for example at end of file, the method returns false with streamvalid true. A
		/// failure after the header (unknown definition, short payload, count mismatch) returns
		/// false with streamvalid false. Data and m_datasize are reset first.
		/// </summary>
		public bool Deserialize(BinaryReader br, out bool streamvalid)
        {
            streamvalid = true;
            Data = new LinkedList<RecordedEvent>();
            m_datasize = 0;
            if (br == null)
                return false;
            bool gottime = false;
            try
            {
                Time = br.ReadUInt32();
                Address = br.ReadUInt16();
                gottime = true;
                RecordedEventType type;
                do
                {
                    ushort index;
                    if (!RecordedEvent.DeserializeKey(br, out type, out index))
                    {
                        streamvalid = false;
                        return false;
                    }
                    if (type != RecordedEventType.EndOfFrame)
                    {
                        // The timeline maps the type and index to an empty event of the right
                        // class, which DeserializeData then fills.
                        var evt = Timeline.NewEventFromEventDefinition(type, index);
                        if (evt == null)
                        {
                            streamvalid = false;
                            return false;
                        }
                        if (!evt.DeserializeData(br))
                        {
                            streamvalid = false;
                            return false;
                        }
                        m_datasize += evt.TotalStoredSize;
                        Data.AddLast(evt);
                    }
                    else
                    {
                        // The terminator's index must equal the number of events read, masked to
                        // 10 bits, or the frame is rejected.
                        ushort check = (ushort)(Data.Count & 1023);
                        if (index != check)
                        {
                            streamvalid = false;
                            return false;
                        }
                    }
                } while (type != RecordedEventType.EndOfFrame);
                return true;
            }
            catch
            {
                streamvalid = (gottime) ? false : true;
                return false;
            }
        }

        #endregion

		#region Built-In Event Creation

		/// <summary>
		/// Accepts only definitions with no payload; integer definitions go through
		/// newintegerevent.
		/// </summary>
		protected bool newevent(RecordedEventDefinition def)
		{
			if (def == null)
				return false;
			if (def.DataType != RecordedDataType.Null)	// This should be an int definition (and we create those in their own way).
				return false;

			var evt = def.NewEvent();
			def.LastEvent = evt;
			m_datasize += evt.TotalStoredSize;
			Data.AddLast(evt);
			if (IsWriting)
				evt.Serialize(m_serializer);
			return true;
		}

		protected bool newintegerevent(RecordedEventDefinition def, long data)
		{
			if (def == null)
				return false;
			if (!def.IsIntegerType)
				return false;
			// The definition builds the event of the right width, and its Data setter truncates
			// the value. The size counter and, while streaming, the output are then updated.
			var evt = def.NewEvent() as RecordedIntegerEvent;
			if (evt == null)
				return false;
			evt.Data = data;
			def.LastEvent = evt;
			m_datasize += evt.TotalStoredSize;
			Data.AddLast(evt);
			if (IsWriting)
				evt.Serialize(m_serializer);
			return true;
		}

		public bool NewIntegerEvent(string key, long data)
		{
			var def = Timeline.GetEventDefinition(key);
			return newintegerevent(def, data);
		}

		public bool NewChannelData(int channel, long data)
		{
			// Only 0 to 65534 reach the lookup, which then decides whether that index exists.
			if ((channel < 0) || (channel >= 65535))
				return false;
			var def = Timeline.GetEventDefinition(RecordedEventType.ChannelData, (ushort)channel) as RecordedChannelDataDefinition;
			if (def == null)
				return false;
			if (!def.IsResolved)
				return false;
			return newintegerevent(def, data);
		}

		public bool NewSimpleChannelData(string key, long data)
		{
			var chdef = Timeline.GetChannelDefinition(key);
			if (chdef == null)
				return false;
			// Simple channels record through their first attached data definition only.
			var def = (chdef.DataDefinitions.First != null) ? chdef.DataDefinitions.First.Value : null;
			if (def == null)
				return false;
			if (!def.IsResolved)
				return false;
			return newintegerevent(def, data);
		}

		public bool NewEvent(string key)
		{
			var def = Timeline.GetEventDefinition(key);
			if (def == null)
				return false;
			return newevent(def);
		}

		#endregion

		#region Background Writing

		/// <summary>
		/// Writes the frame header at once and keeps the writer, so each later New* event is
		/// serialized as it is created. Returns false with no change if already writing, and leaves
		/// writing off for a null or unwritable stream.
		/// </summary>
		public bool BeginWriting(BinaryWriter writer)
		{
			if (IsWriting)
				return false;

			m_serializer = null;

			if (writer == null)
				return false;
			if (!writer.BaseStream.CanWrite)
				return false;

			m_serializer = writer;
			m_serializer.Write(Time);
			m_serializer.Write(Address);
			return true;
		}

		/// <summary>
		/// Closes a streamed frame with its end-of-frame key; when not writing it only clears the
		/// writer.
		/// </summary>
		public void EndWriting()
		{
			if (IsWriting)
				writeendofframe(m_serializer);
			m_serializer = null;
		}

		#endregion

		#region Data

		protected long m_datasize = 0;
		protected BinaryWriter m_serializer = null;

		#endregion
    }
}
