/*
 * Holds one span of recorded frames for a timeline, along with where those frames sit in the
 * timeline's shared binary file (FileOffset and TotalStoredSize) and the span's start tick. To
 * write, call BeginWriting with a writer and offset, then NewFrame repeatedly: each call finishes
 * the previous frame's write and starts the new one on the same writer, and EndWriting closes the
 * last frame and sums the stored sizes. To read, call PostRead after XML deserialization to
 * restore parent links, then Load to decode exactly TotalStoredSize bytes from FileOffset. Frame
 * times are relative to the span start and must strictly increase, and the frame lookups depend on
 * that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EldaRix.Logging
{
	//============================================================================
	// RecordedDataSpan
	//============================================================================
	[XmlRoot("RecordedDataSpan")]
	public class RecordedDataSpan : IComparable<RecordedDataSpan>
	{
		[XmlAttribute("startaction")]
		public RecordedEventType StartAction { get; set; }
		[XmlAttribute("endaction")]
		public RecordedEventType EndAction { get; set; }
		[XmlAttribute("offset")]
		public Int64 FileOffset { get; set; }
		[XmlAttribute("length")]
		public Int64 TotalStoredSize { get; set; }
		[XmlIgnore]
		public RecordedTimeline Parent { get; protected set; }
		[XmlAttribute("start")]
		public UInt64 StartTimeTickOffset { get; set; }
		[XmlElement("AbsoluteStart")]
		public DateTime? AbsoluteStartTime { get; set; }
		[XmlElement("SourceAddress")]
		public UInt32? SourceAddress { get; set; }
		[XmlIgnore]
		public double StartTimeOffsetReference { get { return StartTimeTickOffset * Parent.TickSizeReference; } }
		[XmlIgnore]
		public UInt64 EndTimeTickOffset { get { return (Frames.Count == 0) ? StartTimeTickOffset : StartTimeTickOffset + Frames[Frames.Count - 1].Time; } }
		[XmlIgnore]
		public double EndTimeOffsetReference { get { return EndTimeTickOffset * Parent.TickSizeReference; } }
		/// <summary>
		/// Frames is not part of the XML, so a span made by the parameterless constructor has null
		/// Frames until PostRead's callers run Load or Unload.
		/// </summary>
		[XmlIgnore]
		public List<RecordedFrame> Frames { get; protected set; }
		//----------------------------------------------------------------------------
		// IO
		//----------------------------------------------------------------------------
		protected BinaryWriter m_serializer;
		//----------------------------------------------------------------------------
		// Construction and destruction
		//----------------------------------------------------------------------------
		protected RecordedDataSpan()
		{ }
		public RecordedDataSpan(RecordedTimeline timeline)
		{
			if (timeline == null)
			{
				throw new Exception("RecordedDataSpan() - Null timeline as parent.");
			}
			Parent = timeline;
			Frames = new List<RecordedFrame>();
		}
        //----------------------------------------------------------------------------
        /// <summary>
        /// Should be called after deserialisation
        /// </summary>
        /// <param name="parent"></param>
        public void PostRead(RecordedTimeline parent)
        {
            Parent = parent;
            if (Frames != null)
            {
                for (int f = 0; f < Frames.Count; f++)
                {
                    // Each frame gets this span as its owner; without that, a frame's parent link
                    // stays unset after XML reading.
                    Frames[f].PostRead(this);
                }
            }
        }
		//----------------------------------------------------------------------------
		// Methods
		//----------------------------------------------------------------------------
		protected bool serializeframes(Stream target)
		{
			if (target == null)
			{
				return false;
			}
			if (!target.CanWrite)
			{
				return false;
			}
			// The writer is not disposed here, so the caller remains responsible for closing the
			// stream.
			BinaryWriter serializer = new BinaryWriter(target);
			for (int f = 0; f < Frames.Count; f++)
			{
				// Writing stops at the first frame that fails, and any frames already written stay
				// in the stream.
				if (!Frames[f].Serialize(serializer))
				{
					return false;
				}
			}
			return true;
		}
		protected bool deserializeframes(Stream source)
		{
			// The list is replaced before the checks, so a null or unreadable source leaves the
			// span with no frames.
			Frames = new List<RecordedFrame>();
			if (source == null)
			{
				return false;
			}
			if (!source.CanRead)
			{
				return false;
			}
			BinaryReader deserializer = new BinaryReader(source);
			bool more;
			bool ok = true;
			do
			{
				// Each frame is created at time 0, address 0 and then filled by Deserialize, which
				// returns false when no further frame is read. The final ok value decides the
				// result.
				RecordedFrame frame = new RecordedFrame(this,0,0);
				more = frame.Deserialize(deserializer, out ok);
				if (more)
				{
					Frames.Add(frame);
				}
			}
			while (more);
			return ok;
		}
		protected bool serializeframes(string pathname)
		{
			try
			{
				Stream s = File.OpenWrite(pathname);
				bool r = serializeframes(s);
				s.Close();
				return r;
			}
			catch
			{
				// Any exception from opening, reading or writing the file is reported as false.
				return false;
			}
		}
		protected bool deserializeframes(string pathname)
		{
			try
			{
				Stream s = File.OpenRead(pathname);
				bool r = deserializeframes(s);
				s.Close();
				return r;
			}
			catch
			{
				return false;
			}
		}
        /// <summary>
        /// Frames are cleared before the checks, so a failed load leaves the span empty. Only the
        /// span's own stored length is read from offset; the next span's frames follow it.
        /// </summary>
        public bool Load(string pathname, Int64 offset)
        {
            // Loading is refused while writing, because replacing Frames would detach the frame
            // that the writer is currently filling.
            if (IsWriting)
            {
                return false;
            }
            Frames = new List<RecordedFrame>();
			if (offset < 0 || String.IsNullOrEmpty(pathname))
            {
                return false;
            }
            try
            {
                Stream spanfile = File.OpenRead(pathname);
                spanfile.Seek(offset, SeekOrigin.Begin);
                // Only TotalStoredSize bytes are copied into memory, so decoding ends at this
                // span's end. For example, offset 4096 and size 512 read bytes 4096 to 4607. The
                // cast limits a span to the int range.
                bool r = deserializeframes(new MemoryStream(new BinaryReader(spanfile).ReadBytes((int)TotalStoredSize)));
				spanfile.Close();
				for (int f = 0; f < Frames.Count; f++)
				{
					Frames[f].PostRead(this);
				}
				return r;
            }
            catch
            {
                return false;
            }
        }
        public bool Unload()
        {
            if (IsWriting)
            {
                return false;
            }
            // Frames are dropped but FileOffset and TotalStoredSize are kept, so Load can restore
            // them later.
            Frames = new List<RecordedFrame>();
            return true;
        }
		//----------------------------------------------------------------------------
		// Adding events - base functionality
		//----------------------------------------------------------------------------
		protected void closeexistingframe()
		{
			if (CurrentFrame != null)
			{
				if (IsWriting)
				{
					// The frame being replaced is closed only in write mode; otherwise frames are
					// just held in memory.
					CurrentFrame.EndWriting();
				}
			}
		}
		protected void startnewframewrite()
		{
			if (IsWriting)
			{
				// This must run after the new frame is appended, because CurrentFrame is always
				// the last element.
				CurrentFrame.BeginWriting(m_serializer);
			}
		}
		public RecordedFrame NewFrame(UInt32 time, UInt16 address)
		{
			if (CurrentFrame != null)
			{
				// Times must strictly increase; a time equal to or earlier than the current
				// frame's returns null and changes nothing. For example, current 500 with a new
				// time of 500 is rejected.
				if (time <= CurrentFrame.Time)
				{
					return null;
				}
			}
			closeexistingframe();
			RecordedFrame ns = new RecordedFrame(this, time, address);
			Frames.Add(ns);
			startnewframewrite();
			return ns;
		}
		public RecordedFrame NewFrame(UInt32 time, UInt16 address, string key)
		{
			if (CurrentFrame != null)
			{
				if (time <= CurrentFrame.Time)
				{
					return null;
				}
			}
			closeexistingframe();
			RecordedFrame ns = new RecordedFrame(this, time, address);
			// The keyed event is added before the frame joins the list and its write begins.
			ns.NewEvent(key);
			Frames.Add(ns);
			startnewframewrite();
			return ns;
		}
		//----------------------------------------------------------------------------
		// Write mode methods
		//----------------------------------------------------------------------------
		public bool IsWriting
		{
			get
			{
				if (m_serializer != null)
				{
					return true;
				}
				return false;
			}
		}
		public bool HasFrames
		{
			get
			{
				if (Frames == null)
				{
					return false;
				}
				if (Frames.Count != 0)
				{
					return true;
				}
				return false;
			}
		}
		public RecordedFrame CurrentFrame
		{
			get
			{
				if (Frames.Count == 0)
				{
					return null;
				}
				// This is the last frame; it throws if Frames is still null.
				return Frames[Frames.Count - 1];
			}
		}
        public bool HasAbsoluteStartTime
        {
            get
            {
                return (AbsoluteStartTime.HasValue);
            }
        }
        public bool BeginWriting(BinaryWriter writer, Int64 fileoffset)
		{
			if (IsWriting)
			{
				return false;
			}
			// The writer is cleared first, so a failed check leaves the span out of write mode.
			m_serializer = null;
			if (writer == null)
			{
				return false;
			}
			if (!writer.BaseStream.CanWrite)
			{
				return false;
			}
			m_serializer = writer;
            // This records where in the shared file this span's bytes begin; Load later seeks back
            // to this offset.
            FileOffset = fileoffset;
			return true;
		}
        public void EndWriting(UInt32? endtime)
		{
			if (CurrentFrame != null)
			{
				if (IsWriting)
				{
					CurrentFrame.EndWriting();
				}
			}
			m_serializer = null;
            // The stored size is the sum of the frame sizes, for example 40 + 60 = 100, and Load
            // reads exactly this many bytes.
            TotalStoredSize = 0;
            for (int f = 0; f < Frames.Count; f++)
            {
                TotalStoredSize += Frames[f].TotalStoredSize;
            }
		}
		//----------------------------------------------------------------------------
		// High level methods
		//----------------------------------------------------------------------------
		public RecordedFrame GetFrameForDataSpanTick(UInt32 tick)
		{
			if (Frames.Count == 0)
			{
				return null;
			}
			// Check end frames first
			int lo = 0;
			// This binary search returns the frame with the greatest time that is not above tick.
			// The upper middle is used so that lo = mid always advances. For example, with times
			// 0,10,20,30 and tick 25, lo moves to 2, hi drops to 2, and the frame at 20 is
			// returned.
			int hi = Frames.Count - 1;
			int mid = lo + (hi - lo + 1) / 2;
			while (lo < hi)
			{
				if (Frames[lo].Time == tick)
				{
					return Frames[lo];
				}
				if (Frames[mid].Time == tick)
				{
					return Frames[mid];
				}
				if (Frames[hi].Time == tick)
				{
					return Frames[hi];
				}
				if (Frames[mid].Time < tick)
				{ 
					lo = mid;
				}
				else
				{
					hi = mid - 1;
				}
				mid = lo + (hi - lo + 1) / 2;
			}
			// A tick before the first frame has no frame at or before it.
			if (Frames[lo].Time > tick)
			{
				return null;
			}
			return Frames[lo];
		}
		public RecordedFrame TrackBack(RecordedFrame startframe)
		{
			if (startframe == null)
			{
				return null;
			}
			// Only frames of this span are accepted; the walk runs backwards from the given frame
			// towards the first.
			int frix = Frames.IndexOf(startframe);
			if (frix < 0)
			{
				return null;
			}
			// This is a fresh list built by the timeline, so removing items from it does not
			// affect the timeline's definitions.
			LinkedList<RecordedChannelDataDefinition> lcd = Parent.GetAllChannelDataDefinitions();
			if (lcd == null)
			{
				return null;
			}
			while (frix >= 0 && lcd.Count > 0)
			{ 
				LinkedList<RecordedEvent> lev = Frames[frix].ChannelDataEvents;
				var node = lev.First;
				while (node != null && lcd.Count > 0)
				{
					RecordedChannelDataDefinition cd = Parent.GetChannelDataDefinition(node.Value.EventIndex);
					// Removing a definition already removed, or an index with no channel
					// definition, does nothing.
					lcd.Remove(cd);
					node = node.Next;
				}
				// Once every channel has appeared, this frame is the earliest one needed to give
				// each channel a value.
				if (lcd.Count == 0)
				{
					break;
				}
				frix--;
			}
			if (frix < 0)
			{
				// If some channels never appear, the first frame is returned.
				frix = 0;
			}
			return Frames[frix];
		}
        #region IComparable
        /// <summary>
        /// Spans are ordered only by start tick, so spans with equal starts compare as equal.
        /// </summary>
        public int CompareTo(RecordedDataSpan other)
        {
            if (this.StartTimeTickOffset < other.StartTimeTickOffset)
            {
                return -1;
            }
            if (this.StartTimeTickOffset > other.StartTimeTickOffset)
            {
                return 1;
            }
            return 0;
        }
        #endregion
	}
}
