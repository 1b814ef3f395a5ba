/*
 * Describes the events a recording can contain, and is read and written as XML through
 * XmlSerializer. RecordedEventDefinition ties a string key to an event type, a 10-bit event index
 * and a payload data type, and builds empty RecordedEvent objects of the matching class. Its two
 * subclasses fix the event type to channel data or to custom events. A channel data definition is
 * only usable once TryResolve has bound it to an address space and data item of an Ec3Document,
 * because those links are not serialized. RecordedChannelDefinition groups channel data
 * definitions under one user-interface item, and PostRead turns its serialized key list back into
 * definition objects.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using EldaRix.Collections;
using EldaRix.EC3;

namespace EldaRix.Logging
{
	/// <summary>
	/// XmlInclude lets XmlSerializer write and read both subclasses wherever a
	/// RecordedEventDefinition is expected.
	/// </summary>
	[XmlInclude(typeof(RecordedChannelDataDefinition))]
	[XmlInclude(typeof(RecordedCustomEventDefinition))]
	[XmlRoot("EventDefinition")]
	public class RecordedEventDefinition : IStringKeyedObject
	{
		#region IStringKeyedObject Implementation

		protected string m_key = null;
		public event IStringKeyedObjectKeyChangeHandler KeyChanged = null;

		[XmlAttribute("key")]
		public string Key
		{
			get { return m_key; }
			// KeyChanged is raised with the previous key only when the value differs. String !=
			// compares content, so assigning an equal key raises nothing, and the first assignment
			// reports null as the old key.
			set
			{
				string oldvalue = m_key;
				m_key = value;
				if (oldvalue != m_key)
				{
					NotifyKeyChanged(oldvalue);
				}
			}
		}
		protected void NotifyKeyChanged(string oldvalue)
		{
			if (KeyChanged != null)
				KeyChanged(oldvalue);
		}

		#endregion

		#region Properties

		[XmlAttribute("type")]
		public RecordedEventType EventType { get; set; }
		[XmlAttribute("index")]
		public ushort EventIndex { get; set; }
		[XmlAttribute("datatype")]
		public RecordedDataType DataType { get; set; }
		/// <summary>
		/// True only for the four integer widths. Null, float, string and Bool types give false,
		/// and this is what makes the frame's integer-event path reject them.
		/// </summary>
		[XmlIgnore]
		public bool IsIntegerType
		{
			get
			{
				switch (DataType)
				{
					case RecordedDataType.Int8:
					case RecordedDataType.Int16:
					case RecordedDataType.Int32:
					case RecordedDataType.Int64:
						return true;
					default:
						return false;
				}
			}
		}
		/// <summary>
		/// Not serialized. The frame's event-creation methods point it at the newest event built
		/// from this definition.
		/// </summary>
		[XmlIgnore]
		public RecordedEvent LastEvent { get; set; }

		#endregion

		#region Construction

		public RecordedEventDefinition() { }	// For XML serialization.
		public RecordedEventDefinition(string key, RecordedEventType type, ushort index, RecordedDataType datatype)
		{
			if (string.IsNullOrEmpty(key))
				throw new Exception("RecordedEventDefinition() - Cannot have null key.");
			// The index must fit the 10 bits that RecordedEvent packs beside the type, so 0 to
			// 1023 are accepted and 1024 is rejected.
			if (index >= 1024)
				throw new Exception("RecordedEventDefinition() - Index can only be 10 bits.");

			Key = key;
			EventType = type;
			EventIndex = index;
			DataType = datatype;
		}
		/// <summary>
		/// DataType starts as Unknown here. TryResolve later fills it in from the template's data
		/// item.
		/// </summary>
		protected RecordedEventDefinition(string key, RecordedEventType type, ushort index)
		{
			if (string.IsNullOrEmpty(key))
				throw new Exception("RecordedEventDefinition() - Cannot have null key.");
			if (index >= 1024)
				throw new Exception("RecordedEventDefinition() - Index can only be 10 bits.");

			Key = key;
			EventType = type;
			EventIndex = index;
			DataType = RecordedDataType.Unknown;
		}

		#endregion

		#region Operators

		/// <summary>
		/// Builds a zero-, empty- or false-valued event of the class that matches DataType, with
		/// this definition's type and index. Unknown and any other unlisted type give null, so
		/// callers must check the result.
		/// </summary>
		public RecordedEvent NewEvent()
		{
			switch (DataType)
			{
				case RecordedDataType.Null:
					return new RecordedNullEvent(EventType, EventIndex);
				case RecordedDataType.Int8:
					return new Recorded8bitEvent(EventType, EventIndex, 0);
				case RecordedDataType.Int16:
					return new Recorded16bitEvent(EventType, EventIndex, 0);
				case RecordedDataType.Int32:
					return new Recorded32bitEvent(EventType, EventIndex, 0);
				case RecordedDataType.Int64:
					return new Recorded64bitEvent(EventType, EventIndex, 0);
				case RecordedDataType.Single:
					return new RecordedSingleFloatEvent(EventType, EventIndex, 0);
				case RecordedDataType.Double:
					return new RecordedDoubleFloatEvent(EventType, EventIndex, 0);
				case RecordedDataType.Ascii:
					return new RecordedAsciiStringEvent(EventType, EventIndex, "");
				case RecordedDataType.Unicode:
					return new RecordedUnicodeStringEvent(EventType, EventIndex, "");
				case RecordedDataType.Bool:
					return new RecordedBoolEvent(EventType, EventIndex, false);
				default:
					return null;
			}
		}

		public void ClearLastEvent() { LastEvent = null; }

		#endregion
	}

	[XmlRoot("ChannelDefinition")]
	public class RecordedChannelDataDefinition : RecordedEventDefinition
	{
		#region Properties

		[XmlIgnore]
		public Ec3Document Template { get; protected set; }
		[XmlIgnore]
		public Ec3AddressSpace AddressSpace { get; protected set; }
		[XmlIgnore]
		public Ec3DataItem DataItem { get; protected set; }
		/// <summary>
		/// The only template link that is written to XML. Together with Key, TryResolve uses it to
		/// find the address space and data item again after loading.
		/// </summary>
		[XmlAttribute("addrspace")]
		public string AddressSpaceKey { get; set; }

		/// <summary>
		/// All three links must be set. A definition read from XML stays unresolved until
		/// TryResolve succeeds, and the frame refuses to record channel data for it until then.
		/// </summary>
		public bool IsResolved { get { return ((Template == null) || (AddressSpace == null) || (DataItem == null)) ? false : true; } }

		#endregion

		#region Construction

		protected RecordedChannelDataDefinition() { }	// For XML serialization.
		public RecordedChannelDataDefinition(ushort channelindex, string channelkey, RecordedDataType datatype) : base(channelkey, RecordedEventType.ChannelData, channelindex, datatype) { }
		/// <summary>
		/// The data-item key becomes Key. The base constructor runs first, so a null or empty
		/// data-item key fails there with the base message before these checks run.
		/// </summary>
		public RecordedChannelDataDefinition(ushort channelindex, Ec3Document template, string addressspacekey, string dataitemkey) : base(dataitemkey,  RecordedEventType.ChannelData, channelindex)
		{
			if(template == null)
				throw new Exception("RecordedChannelDefinition - Must supply ECU template with channel.");
			if(string.IsNullOrEmpty(addressspacekey))
				throw new Exception("RecordedChannelDefinition - Address-Space key not supplied.");
			if(string.IsNullOrEmpty(dataitemkey))
				throw new Exception("RecordedChannelDefinition - Channel data-item key not supplied.");

			AddressSpaceKey = addressspacekey;
			if(!TryResolve(template))
				throw new Exception("RecordedChannelDefinition - Failed to resolve the channel with the template.");
		}

		#endregion

		#region Operations

		/// <summary>
		/// Looks up the address space by AddressSpaceKey, then the data item by Key, and accepts
		/// the item only if it can be a channel source. DataType is reset to Null first. A failed
		/// lookup clears the links found so far, so IsResolved reports false.
		/// </summary>
		public bool TryResolve(Ec3Document ec3)
		{
			DataType = RecordedDataType.Null;
			if (ec3 == null)
				return false;
			AddressSpace = ec3.DataStructure.GetAddressSpace(AddressSpaceKey);
			if (AddressSpace == null)
				return false;
			DataItem = AddressSpace.GetDataItem(Key);
			if (DataItem == null)
			{
				AddressSpace = null;
				return false;
			}
			if (!DataItem.CanBeChannelSource)
			{
				AddressSpace = null;
				DataItem = null;
				return false;
			}
			Template = ec3;

			// Maps the item's width regardless of sign. For example, Sign_16 and Unsign_16 both
			// become Int16, and 24-bit items widen to Int32. An unlisted item type still resolves
			// but keeps DataType Null.
			switch (DataItem.DataType)
			{
				case Ec3DataItemDataType.Unsign_8:
				case Ec3DataItemDataType.Sign_8:
					DataType = RecordedDataType.Int8;
					break;
				case Ec3DataItemDataType.Unsign_16:
				case Ec3DataItemDataType.Sign_16:
					DataType = RecordedDataType.Int16;
					break;
				case Ec3DataItemDataType.Unsign_24:
				case Ec3DataItemDataType.Unsign_32:
				case Ec3DataItemDataType.Sign_24:
				case Ec3DataItemDataType.Sign_32:
					DataType = RecordedDataType.Int32;
					break;
				case Ec3DataItemDataType.Sign_64:
					DataType = RecordedDataType.Int64;
					break;
				case Ec3DataItemDataType.Float_32:
					DataType = RecordedDataType.Single;
					break;
				case Ec3DataItemDataType.Float_64:
					DataType = RecordedDataType.Double;
					break;
			}
			return true;
		}

		#endregion
	}

	[XmlRoot("CustomEventDefinition")]
	public class RecordedCustomEventDefinition : RecordedEventDefinition
	{
		#region Construction

		protected RecordedCustomEventDefinition() { }
		public RecordedCustomEventDefinition(ushort index, string key, RecordedDataType datatype) : base(key, RecordedEventType.CustomEvent, index, datatype) { }

		#endregion
	}

	//#################################################################################################

	public class RecordedChannelDefinition : IStringKeyedObject
	{
		#region IStringKeyedObject Implementation

		protected string m_key = null;
		public event IStringKeyedObjectKeyChangeHandler KeyChanged = null;

		[XmlAttribute("key")]
		public string Key
		{
			get { return m_key; }
			set
			{
				string oldvalue = m_key;
				m_key = value;
				if (oldvalue != m_key)
				{
					NotifyKeyChanged(oldvalue);
				}
			}
		}
		protected void NotifyKeyChanged(string oldvalue)
		{
			if (KeyChanged != null)
				KeyChanged(oldvalue);
		}

		#endregion
		#region Properties

		[XmlIgnore]
		public RecordedTimeline Parent { get; protected set; }
		[XmlIgnore]
		public Ec3Document Template { get; protected set; }
		[XmlIgnore]
		public Ec3UserItem Channel { get; protected set; }
		[XmlIgnore]
		public bool IsResolved { get { return ((Template == null) || (Channel == null)) ? false : true; } }

		/// <summary>
		/// Only DataKeys is stored in XML. DataDefinitions holds the matching objects and must be
		/// rebuilt by PostRead after loading.
		/// </summary>
		[XmlArray("DataKeys")]
		[XmlArrayItem("DataKey")]
		public SerializableLinkedList<string> DataKeys;
		[XmlIgnore]
		public LinkedList<RecordedChannelDataDefinition> DataDefinitions;

		#endregion

		#region Construction

		public RecordedChannelDefinition() { }	// For XML serialization.
		/// <summary>
		/// Key and Template both come from the user item, so the channel is resolved from the
		/// start. Both lists start empty.
		/// </summary>
		public RecordedChannelDefinition(RecordedTimeline parent, Ec3UserItem channel)
		{
			if (parent == null)
				throw new Exception("RecordedChannelDefinition() - Must supply parent timeline.");
			if (channel == null)
				throw new Exception("RecordedChannelDefinition() - Null channel.");

			Parent = parent;
			Channel = channel;
			Key = Channel.Key;
			Template = Channel.Root;

			DataKeys = new SerializableLinkedList<string>();
			DataDefinitions = new LinkedList<RecordedChannelDataDefinition>();
		}

		#endregion

		#region Operations

		/// <summary>
		/// Template is assigned before the lookup and cleared if no user item has this Key, so
		/// after a failure IsResolved is false.
		/// </summary>
		public bool TryResolve(Ec3Document ec3)
		{
			Template = ec3;
			if (ec3 == null)
				return false;

			Channel = Template.UserInterface.GetUserItem(Key);
			if (Channel == null)
			{
				Template = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// A null definition, the same object twice, or an already-listed key is ignored. Otherwise
		/// the key and the object are appended together, so both lists keep the same order.
		/// </summary>
		public void AttachData(RecordedChannelDataDefinition datadef)
		{
			if (datadef == null)
				return;

			if (DataDefinitions.Contains(datadef) || DataKeys.Contains(datadef.Key))
				return;

			DataKeys.AddLast(datadef.Key);
			DataDefinitions.AddLast(datadef);
		}

		/// <summary>
		/// Called after XML loading. It restores the unserialized parent timeline, then rebuilds
		/// DataDefinitions by looking up each stored key in order through that timeline.
		/// </summary>
		public void PostRead(RecordedTimeline parent)
		{
			Parent = parent;
			DataDefinitions = new LinkedList<RecordedChannelDataDefinition>();
			for (var node = DataKeys.First; node != null; node = node.Next)
			{
				var def = Parent.GetChannelDataDefinition(node.Value);
				DataDefinitions.AddLast(def);
			}
		}

		#endregion
	}
}
