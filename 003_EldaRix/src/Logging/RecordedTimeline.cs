using EldaRix.EC3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace EldaRix.Logging
{
	//============================================================================
	// RecordedTimeline
	//============================================================================
	[XmlRoot("RecordedTimeline")]
    public class RecordedTimeline : IDisposable
    {
		/// <summary>
		/// The file name (no path) of the binary file that holds the 
		/// timeline events
		/// </summary>
		protected string m_datafilename;
		[XmlIgnore]
		public RecordedTimelineGroup Parent { get; protected set; }
		[XmlIgnore]
		public RecordedDataSet Root { get { return Parent.Parent; } }
		[XmlAttribute("id")]
		public Guid Id { get; set; }
		[XmlAttribute("title")]
		public string Title { get; set; }
		[XmlAttribute("startoffset")]
		public double StartReferenceOffset { get; set; }
		[XmlElement("description")]
		public string Description { get; set; }
		[XmlAttribute("template")]
		public string TemplateFilename { get; set; }
		[XmlAttribute("templatetype")]
		public Ec3DocumentSourceType TemplateSource { get; set; }
		[XmlIgnore]
		public Ec3Document Template { get; protected set; }
		[XmlAttribute("unit")]
		public RecordedTimebaseUnit BaseUnit { get; set; }
		[XmlAttribute("multiplier")]
		public double BaseUnitMultiplier { get; set; }
		/// <summary>
		/// Converts one tick into reference units, which are milliseconds. With Seconds and a
		/// multiplier of 0.5 a tick is 500.0; with Microseconds and a multiplier of 250 it is 0.25.
		/// </summary>
		[XmlIgnore]
		public double TickSizeReference
		{
			get
			{
				switch (BaseUnit)
				{
					case RecordedTimebaseUnit.Microseconds: return BaseUnitMultiplier / 1000.0;
					case RecordedTimebaseUnit.Milliseconds: return BaseUnitMultiplier;
					case RecordedTimebaseUnit.Seconds: return BaseUnitMultiplier * 1000.0;
					case RecordedTimebaseUnit.Minutes: return BaseUnitMultiplier * 60.0 * 1000.0;
					case RecordedTimebaseUnit.Hours: return BaseUnitMultiplier * 60.0 * 60.0 * 1000.0;
					// Any BaseUnit value outside these five cases throws here, and so does every
					// property that scales by tick size.
					default: throw new Exception("TickSizeInReferenceUnits - unsupported base unit.");
				}
			}
		}
		[XmlAttribute("datafile")]
		public string DataFile
		{
			get { return m_datafilename; }
			set { m_datafilename = value; }
		}
		/// <summary>
		/// The length is taken from the last span only, so it assumes Spans is ordered by start
		/// time. A span with no frames ends at its own start tick.
		/// </summary>
		[XmlIgnore]
		public double TimelineLengthReference
		{ 
			get
			{
				if (Spans.Count == 0)
				{
					return 0.0;
				}
				return Spans[Spans.Count - 1].EndTimeTickOffset * TickSizeReference;
			} 
		}
		[XmlIgnore]
		public double EndReferenceOffset { get { return StartReferenceOffset + TimelineLengthReference; } }
		/// <summary>
		/// The group's offset is added only when the group has one. Otherwise the timeline's own
		/// start offset stands alone.
		/// </summary>
		[XmlIgnore]
		public double EffectiveTimelineStartReference
		{
			get
			{
				double effectivestart = StartReferenceOffset;
				if (Parent.StartReferenceOffset.HasValue)
					effectivestart += Parent.StartReferenceOffset.Value;
				return effectivestart;
			}
		}
		protected Dictionary<UInt16, RecordedEventDefinition> m_eventindexmap;
		protected int m_maxchannel;
		[XmlElement("DeviceId")]
		public string DeviceId { get; set; }
		[XmlElement("DeviceSerialNumber")]
		public string DeviceSerialNumber { get; set; }
		[XmlElement("DeviceBillOfMaterialsNumber")]
		public string DeviceBillOfMaterialsNumber { get; set; }
		[XmlElement("VehicleId")]
		public string VehicleId { get; set; }
		[XmlArray("EventDefinitions")]
		[XmlArrayItem(Type= typeof(RecordedEventDefinition))]
		[XmlArrayItem(Type = typeof(RecordedChannelDataDefinition))]
		[XmlArrayItem(Type = typeof(RecordedCustomEventDefinition))]
		public EldaRix.Collections.KeyedList<RecordedEventDefinition> EventDefinitions { get; set; }
		[XmlArray("Channels")]
		[XmlArrayItem("Channel")]
		public EldaRix.Collections.KeyedList<RecordedChannelDefinition> Channels { get; set; }
		[XmlArray("Spans")]
		[XmlArrayItem("Span")]
		public List<RecordedDataSpan> Spans { get; set; }
		//----------------------------------------------------------------------------
		// IO
		//----------------------------------------------------------------------------
		protected BinaryWriter m_serializer;
		protected Stream m_outputstream;
		protected long m_spanfileoffset;
        //----------------------------------------------------------------------------
        // Construction and destruction
        //----------------------------------------------------------------------------
        protected RecordedTimeline()
        { }
        public RecordedTimeline(Ec3Document template,
                                RecordedTimelineGroup parent,
                                RecordedTimebaseUnit unit, double multiplier)
        {
            if (template == null)
            {
                throw new Exception("RecordedTimeline() - With null template.");
            }
            if (parent == null)
            {
                throw new Exception("RecordedTimeline() - Null group as parent.");
            }
            // A zero or negative multiplier would make tick sizes zero or negative and break every
            // time conversion, so it is refused here.
            if (multiplier <= 0)
            {
                throw new Exception("RecordedTimeline() - Base unit multiplier cannot be zero or negative.");
            }
            // The Id also names the binary data file ("<Id>.bin"), so each new timeline writes to
            // its own file.
            Id = Guid.NewGuid();
            Template = template;
            TemplateFilename = Path.GetFileName(template.Pathname);
            TemplateSource = template.SourceType;

            Parent = parent;

            BaseUnit = unit;
            BaseUnitMultiplier = multiplier;
            EventDefinitions = new EldaRix.Collections.KeyedList<RecordedEventDefinition>();
            m_eventindexmap = new Dictionary<UInt16, RecordedEventDefinition>();
            Channels = new EldaRix.Collections.KeyedList<RecordedChannelDefinition>();
            Spans = new List<RecordedDataSpan>();
			m_maxchannel = 0;
		}

		//---------------------------------------------------------------
		// Resolve the timeline's definitions to the current template.
		//---------------------------------------------------------------
		
		/// <summary>
		/// Re-resolves to a new (probably current) template
		/// </summary>
		/// <param name="template"></param>
		/// <returns></returns>
		public bool SynchroniseWithTemplate(Ec3Document template)
		{
			if (template == null)
			{
				return false;
			}
			// Reference equality only. The same template object is treated as already resolved and
			// nothing is redone.
			if (template == Template)
			{
				return true;
			}
			Template = template;
			// The constructor stores only the file name, but this line stores the full Pathname.
			TemplateFilename = template.Pathname;
			TemplateSource = template.SourceType;
			bool succeeded = true;
			var next = EventDefinitions.First;
			while (next != null)
			{
				RecordedChannelDataDefinition chan = next.Value as RecordedChannelDataDefinition;
				if (chan != null)
				{
					succeeded &= chan.TryResolve(template);
				}
				next = next.Next;
			}
			var nextc = Channels.First;
			while (nextc != null)
			{
				RecordedChannelDefinition chan = nextc.Value;
				if (chan != null)
				{
					succeeded &= chan.TryResolve(template);
				}
				nextc = nextc.Next;
			}
			return succeeded;
		}
		//---------------------------------------------------------------
		// Creating new data elements (not events or data, just schema)
		//---------------------------------------------------------------
		
		/// <summary>
		/// Adds a channel definition for the specified EC3 channel and all its 
		/// content (and optionally, presentation items)
		/// </summary>
		/// <param name="channel"></param>
		/// <returns></returns>
		public bool AddChannel(Ec3UserItem channel, bool includepresentation)
		{
			if (channel == null)
			{
				return false;
			}
			if (channel.UserItemType != Ec3UserItemType.Channel)
			{
				return false;
			}
			RecordedChannelDefinition existingchannel = GetChannelDefinition(channel.Key);
			if (existingchannel != null)
			{
				return true;
			}
			LinkedList<Ec3DataItem> ds = new LinkedList<Ec3DataItem>();
			channel.GetDescendantDataItemsForContent(ds);
			if (ds.Count == 0)
			{
				return false;
			}
			// Presentation items are appended after the content items, so they take higher channel
			// indexes.
			if (includepresentation)
			{
				channel.GetDescendantDataItemsForPresentation(ds);
			}
			RecordedChannelDefinition newchannel = new RecordedChannelDefinition(this, channel);
			bool succeeded = true;
			LinkedListNode<Ec3DataItem> next = ds.First;
			while (next != null)
			{

				// Each data item takes the next free channel index. If any item fails, the loop
				// stops and the channel is not added, but definitions created before the failure
				// stay in EventDefinitions.
				RecordedChannelDataDefinition newchan = AddChannelDataDefinition(next.Value.AddressSpace.Key, next.Value.Key);
				if (newchan == null)
				{
					succeeded = false;
					break;
				}
				newchannel.AttachData(newchan);
				next = next.Next;
			}
			if (succeeded)
			{
				Channels.AddLast(newchannel);
			}
			return succeeded;
		}

		/// <summary>
		/// Add a new channel data definition to this timeline that refers 
		/// to an EC3 data item we are protocol converting.  This must be 
		/// done to the originating RecordedTimeline: new channel definitions
		/// are not created on timelines downstream of that (i.e. this method
		/// will only attach definitions on this timeline, not downstream 
		/// timelines)
		/// </summary>
		/// <param name="channelindex"></param>
		/// <param name="addressspacekey"></param>
		/// <param name="dataitemkey"></param>
		/// <returns></returns>
		public RecordedChannelDataDefinition AddChannelDataDefinition(UInt16 channelindex, string addressspacekey, string dataitemkey)
		{
			try
			{
				if (EventDefinitions.ContainsKey(dataitemkey))
				{
					return null;
				}
				RecordedChannelDataDefinition existingchannel = GetEventDefinition(RecordedEventType.ChannelData, channelindex) as RecordedChannelDataDefinition;
				if (existingchannel != null)
				{
					return existingchannel;
				}

				RecordedChannelDataDefinition ns = new RecordedChannelDataDefinition(channelindex, Template, addressspacekey, dataitemkey);
				// The result of TryResolve is ignored, so the definition is added even if it does
				// not resolve against the template.
				ns.TryResolve(Template);
                EventDefinitions.AddLast(dataitemkey, ns, true);
				m_eventindexmap[ns.EventIndex] = ns;
				// m_maxchannel is only raised here. The no-index overload hands out indexes
				// counting up from it.
				m_maxchannel = Math.Max(m_maxchannel, channelindex);
				return ns;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Allocates the index one above the highest in use. For example, after index 5 the next is
		/// 6. Indexes stop at 1023, and past that the method returns null.
		/// </summary>
		public RecordedChannelDataDefinition AddChannelDataDefinition(string addressspacekey, string channelkey)
		{
			if (m_maxchannel >= 1023)
			{
				return null;
			}
			return AddChannelDataDefinition(checked((UInt16)(m_maxchannel + 1)), addressspacekey, channelkey);
		}
		/// <summary>
		/// Add a new event to the timeline
		/// </summary>
		/// <param name="key"></param>
		/// <param name="type"></param>
		/// <param name="index"></param>
		/// <param name="datatype"></param>
		/// <returns></returns>
		public bool AddEventDefinition(string key, RecordedEventType type, UInt16 index, RecordedDataType datatype)
        {
            try
            {
                if (EventDefinitions.ContainsKey(key))
                {
                    return false;
                }
				if (null != GetEventDefinition(type, index))
				{
					return false;
				}
				RecordedEventDefinition ns = new RecordedEventDefinition(key, type, index, datatype);
                EventDefinitions.AddLast(key, ns, true);
				m_eventindexmap[ns.EventIndex] = ns;
                return true;
            }
            catch
            {
                return false;
            }
        }
		public bool AddEventDefinition(string key, RecordedEventType type, RecordedDataType datatype)
		{
			return AddEventDefinition(key, type, 0, datatype);
		}
		public bool AddEventDefinition(string key, RecordedEventType type)
        {
            return AddEventDefinition(key, type, 0, RecordedDataType.Null);
        }

        //----------------------------------------------------------------------------
        // Accessing members
        //----------------------------------------------------------------------------
        /// <summary>
        /// Get the definition of an event that has the specified type and event index.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public RecordedEventDefinition GetEventDefinition(RecordedEventType type, UInt16 index)
		{
			var next = EventDefinitions.First;
			while (next != null)
			{
				if (next.Value.EventType == type && next.Value.EventIndex == index)
				{
					return next.Value;
				}
				next = next.Next;
			}
			return null;
		}
		/// <summary>
		/// Looks up a particular event definition based upon its key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public RecordedEventDefinition GetEventDefinition(string key)
        {
			// The key is upper-cased before lookup, which assumes EventDefinitions stores keys in
			// upper case. A null key throws here.
			key = key.ToUpper();
            if (!EventDefinitions.ContainsKey(key))
            {
                return null;
            }
            return EventDefinitions[key];
        }
		/// <summary>
		/// Looks up an event definition by its compile event index
		/// </summary>
		/// <param name="eventindex"></param>
		/// <returns></returns>
		public RecordedEventDefinition GetEventDefinition(UInt16 eventindex)
		{
			if (!m_eventindexmap.ContainsKey(eventindex))
			{
				return null;
			}
			return m_eventindexmap[eventindex];
		}
		/// <summary>
		/// Looks up a particular channel item definition based upon its event index
		/// </summary>
		/// <param name="eventindex"></param>
		/// <returns></returns>
		public RecordedChannelDataDefinition GetChannelDataDefinition(UInt16 eventindex)
		{
			return GetEventDefinition(eventindex) as RecordedChannelDataDefinition;
		}
		/// <summary>
		/// Looks up a particular channel item definition based upon its EC3 key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public RecordedChannelDataDefinition GetChannelDataDefinition(string key)
		{
			return GetEventDefinition(key) as RecordedChannelDataDefinition;
		}
		/// <summary>
		/// Looks up a particular channel definition based upon its EC3 channel key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public RecordedChannelDefinition GetChannelDefinition(string key)
		{
			if (!Channels.ContainsKey(key))
			{
				return null;
			}
			return Channels[key];
		}
		/// <summary>
		/// Returns all channel data definitions defined in the timeline
		/// </summary>
		/// <returns></returns>
		public LinkedList<RecordedChannelDataDefinition> GetAllChannelDataDefinitions()
		{
			IEnumerable<RecordedChannelDataDefinition> c = EventDefinitions.OfType<RecordedChannelDataDefinition>();
			if (c == null)
			{
				return null;
			}
			return new LinkedList<RecordedChannelDataDefinition>(c);
		}
		//----------------------------------------------------------------------------
		/// <summary>
		/// Creates a new cleared event object for specified event index.  The event
		/// can be further specialised by calling the coresponding Set() method on
		/// the RecordedEvent object.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public RecordedEvent NewEventFromEventDefinition(RecordedEventType type, UInt16 index)
        {
			RecordedEventDefinition r = GetEventDefinition(type,index);
			if (r == null)
            {
                return null;
            }
            return r.NewEvent();
        }
        //----------------------------------------------------------------------------
        // Data spans
        //----------------------------------------------------------------------------
        
        protected void closeexistingspan()
		{
			if (CurrentSpan != null)
			{
				if (IsWriting)
				{
					CurrentSpan.EndWriting(null);
					m_spanfileoffset += CurrentSpan.TotalStoredSize;
				}
			}
		}
		protected void startnewspanwrite()
		{
			// Last-event values are cleared at every span boundary, so change detection starts
			// fresh in each new span.
			ResetLastEvents();
			if (IsWriting)
			{
				CurrentSpan.BeginWriting(m_serializer, m_spanfileoffset);
			}
		}
		public RecordedDataSpan NewSpan(RecordedEventType startaction, UInt64 starttime)
		{
			// The previous span must be closed before the new span is added, because CurrentSpan
			// is always the last span in the list.
			closeexistingspan();
			RecordedDataSpan ns = new RecordedDataSpan(this);
			ns.StartAction = startaction;
			ns.StartTimeTickOffset = starttime;
			Spans.Add(ns);
			startnewspanwrite();
			return ns;
		}
		public RecordedDataSpan NewSpan(RecordedEventType startaction, DateTime absolutetime)
		{
			closeexistingspan();
			RecordedDataSpan ns = new RecordedDataSpan(this);
			ns.StartAction = startaction;
			ns.AbsoluteStartTime = absolutetime;
			Spans.Add(ns);
			startnewspanwrite();
			return ns;
		}
		//----------------------------------------------------------------------------
		// The 'last-sent event' is the last event of a particular definition that 
		// has been recorded, stored in a list clossely aligned with the definition
		// list in the timeline: these functions clear all those last event values.
		// as well as providing a function to access an event's last event.
		//----------------------------------------------------------------------------
		public void ResetLastEvents()
		{
			var node = EventDefinitions.First;
			while (node != null)
			{
				node.Value.ClearLastEvent();
				node = node.Next;
			}
		}
		/// <summary>
		/// Only removes the span from the list; nothing is changed in the data file.
		/// </summary>
		public void DeleteCurrentSpan()
		{
			if (Spans.Count == 0)
			{
				return;
			}
			Spans.RemoveAt(Spans.Count - 1);
		}
		/// <summary>
		/// For a simple channel (not multistate) that is a single 
		/// int (signed or unsigned), this is a quick check to see if 
		/// the value is different to the last one. 
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool HasSimpleChannelDataChanged(string key, Int64 data)
		{
			RecordedChannelDefinition m30channel = GetChannelDefinition(key);
			if (m30channel == null)
			{
				return false;
			}
			// Only the first data definition of the channel is checked. A channel with no data
			// definitions throws here, because First is null.
			RecordedChannelDataDefinition eventdef = m30channel.DataDefinitions.First.Value;
			if (eventdef == null)
			{
				return false;
			}
			if (!eventdef.IsIntegerType)
			{
				return false;
			}
			if (eventdef.LastEvent == null)
			{
				// With no previous event, the value counts as changed so that the first value is
				// always recorded.
				return true;
			}
			RecordedIntegerEvent evt = eventdef.LastEvent as RecordedIntegerEvent;
			if (evt.Data != data)
			{
				return true;
			}
			return false;
		}
		//----------------------------------------------------------------------------
		// Write mode methods
		//----------------------------------------------------------------------------
		public RecordedDataSpan CurrentSpan
		{
			get
			{
				if (Spans.Count == 0)
				{
					return null;
				}
				return Spans[Spans.Count - 1];
			}
		}
		public bool IsWriting
		{
			get
			{
				if (m_serializer == null)
				{
					return false;
				}
				return true;
			}
		}
		public bool BeginWrite()
		{
			if (!Root.IsOpen)
			{
				return false;
			}
			return BeginWrite(Root.WorkingFolder);
		}
		/// <summary>
		/// Fails if already writing. An existing data file with the same name is truncated by
		/// File.Create.
		/// </summary>
		public bool BeginWrite(string folder)
		{
			if (IsWriting)
			{
				return false;
			}
			string f = String.Format("{0}.bin", Id.ToString());
			string ns = Path.Combine(folder, f);
			try
			{
				m_outputstream = File.Create(ns);
				m_serializer = new BinaryWriter(m_outputstream);
				DataFile = f;
				m_spanfileoffset = 0;
				// If spans already exist, the last one resumes writing at file offset zero.
				if (CurrentSpan != null)
				{
					CurrentSpan.BeginWriting(m_serializer, m_spanfileoffset);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Dispose calls this with no action. A current span gets its end action set even when
		/// nothing is being written.
		/// </summary>
		public void EndWriting(RecordedEventType endaction, uint? time)
		{
			// No span action means just close what we're writing.
			if (CurrentSpan != null)
			{
				CurrentSpan.EndWriting(time);
				CurrentSpan.EndAction = endaction;
				m_spanfileoffset += CurrentSpan.TotalStoredSize;
			}
			if (m_serializer != null)
			{
				// Closing the writer also closes the output stream, so m_outputstream needs no
				// separate close.
				m_serializer.Close();
			}
			m_serializer = null;
			m_outputstream = null;
		}

		//----------------------------------------------------------------------------
		// Load mode methods
		//----------------------------------------------------------------------------
		public bool LoadSpan(string folder, RecordedDataSpan span)
		{
			if (span == null)
			{
				return false;
			}
			if (span.Parent != this)
			{
				return false;
			}
			if (IsWriting)
			{
				return false;
			}
			string pathname = Path.Combine(folder, DataFile);
			// Each span is read from its own stored offset within the timeline's single data file.
			return span.Load(pathname, span.FileOffset);
		}
		public bool LoadAll()
		{
			return LoadAll(Root.WorkingFolder);
		}
		public bool LoadAll(string folder)
		{
			if (IsWriting)
			{
				return false;
			}
			string pathname = Path.Combine(folder, DataFile);
			// Stops at the first span that fails to load, leaving the earlier spans loaded.
			for (int s = 0; s < Spans.Count; s++)
			{
				if (!Spans[s].Load(pathname, Spans[s].FileOffset))
				{
					return false;
				}
			}
			return true;
		}
		public bool Unload()
		{
			if (IsWriting)
			{
				return false;
			}
			for (int s = 0; s < Spans.Count; s++)
			{
				Spans[s].Unload();
			}
			return true;
		}


		//----------------------------------------------------------------------------
		/// <summary>
		/// Should be called after an instance is deserialized from file.
		/// This ensures the event definition KeyedList has its node cache
		/// updated, and also passes the call onto the next level.
		/// </summary>
		public void PostRead(RecordedTimelineGroup parent)
		{
			if (parent == null)
			{
				throw new Exception("RecordedTimeline.PostRead() - null parent.");
			}
			Parent = parent;
			for (int s = 0; s < Spans.Count; s++)
			{
				Spans[s].PostRead(this);
			}
			EventDefinitions.Synchronize();
			buildeventindexmap();
			var next = Channels.First;
			while (next != null)
			{
				next.Value.PostRead(this);
				next = next.Next;
			}
		}
		//----------------------------------------------------------------------------
		// Internal accessor methods
		//----------------------------------------------------------------------------
		protected void buildeventindexmap()
		{
			m_eventindexmap = new Dictionary<ushort, RecordedEventDefinition>();
			var next = EventDefinitions.First;
			while (next != null)
			{
				m_eventindexmap[next.Value.EventIndex] = next.Value;
				next = next.Next;
			}
		}
		//----------------------------------------------------------------------------
		// High level methods
		//----------------------------------------------------------------------------
		/// <summary>
		/// Do a binary search to find the span that contains the given tick.
		/// </summary>
		/// <param name="tick"></param>
		/// <returns></returns>
		public RecordedDataSpan GetSpanAtTimelineTick(ulong tick)
		{
			if (Spans.Count == 0)
			{
				return null;
			}
			// Check end spans first
			int lo = 0;
			int hi = Spans.Count - 1;
			int mid = lo + (hi - lo) / 2;
			while (lo <= hi)
			{
				if (tick >= Spans[lo].StartTimeTickOffset && tick <= Spans[lo].EndTimeTickOffset)
				{
					return Spans[lo];
				}
				if (tick >= Spans[mid].StartTimeTickOffset && tick <= Spans[mid].EndTimeTickOffset)
				{
					return Spans[mid];
				}
				if (tick >= Spans[hi].StartTimeTickOffset && tick <= Spans[hi].EndTimeTickOffset)
				{
					return Spans[hi];
				}
				// When the middle span ends before the tick, the tick must lie in a later span, so
				// the search moves right.
				if (Spans[mid].EndTimeTickOffset < tick)
				{
					lo = mid + 1;
				}
				else
				{ 
					hi = mid - 1;
				}
				mid = lo + (hi - lo) / 2;
			}
			return null;
		}
		//----------------------------------------------------------------------------
		// IDisposable
		//----------------------------------------------------------------------------
		bool disposed = false;
		public void Dispose()
		{ 
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The guard runs only once. Later calls do nothing, and the finalizer path (disposing
		/// false) does not close the writer.
		/// </summary>
		void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					EndWriting(RecordedEventType.None, null);
				}
			}
			disposed = true;
		}
    }
}
