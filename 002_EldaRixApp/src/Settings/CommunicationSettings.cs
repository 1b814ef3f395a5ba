using EldaRix.Collections;
using EldaRix.IO;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using EldaRix.IO.CAN;
using EldaRix.IO.Serial;
using EldaRix.Settings;

using Linq = System.Linq;


namespace EldaRix.App.Settings
{
	/// <summary>
	/// This class defines the communications settings which are stored
	/// in the persistence settings. It should be generic according
	/// to the application type and hardware requirements.
	/// 
	/// note: all these settings are start-enforced (apart from the port
	/// settings, which are really only stop-enforced.
	/// ie: the ECU or other library has to be shutdown and restarted
	/// for the change to take effect.
	/// 
	/// refactoring notes:
	/// the initial parameters:
	/// It includes various hardware aspects (and settings, ie:
	///		ConnectAsECUs - checkbox on or off on start is a setting that not every application uses).
	///		The baudrates are though also slightly dependent currently on this and other settings
	///			(they set their speeds appropriately here - and clamp/deny choices available).
	///		The Port list, however, seems to be invariant - all hardware found is added
	///			into the dropdown box. The communications class specific
	///			initial page state may be used to set up the ECUs that are in the interfaces (although this can
	///			also be overridden in the communications tree).
	///			Code Transfer = 1M, Map download = 230k 
	/// 
	///		Certainly, the default values should move to the application layer settings.
	///		Most of these are also subsumed onto the persistence settings port objects.
	/// 
	/// </summary>
	[XmlRoot("CommunicationSettings")]
	[XmlInclude(typeof(CANChannelSettings))]
	public class CommunicationSettings : SettingsNode
	{

		/// <summary>
		/// defines whether communications subsystem is active.
		/// if it is not active, the communications library will not
		/// attempt to connect ECUs.
		/// In this native .NET code this is a subset of the checkbox selections inside the 'communications' dialog:
		/// ie: 'LiveMode', and 'EnableCommunication'
		/// </summary>
		[XmlElement("IsCommsEnabled")]
		public Nullable<bool> Setting_IsCommsEnabled { get; set; }
		/// <summary>
		/// XML only carries the nullable form. This accessor throws if the value was never set at
		/// any merged level.
		/// </summary>
		[XmlIgnore]
		public bool IsCommsEnabled
		{
			get { return Setting_IsCommsEnabled.Value; }
			set { Setting_IsCommsEnabled = value; }
		}

		/// <summary>
		/// When communications are active, defines whether the ECUs are specified
		/// as individual interface containers (ie, a multiple can be viewed as
		/// individual items and inited simultaneously), or as aggregate ECU, which
		/// resolve aggregate ECU addresses.
		/// </summary>
		[XmlElement("ConnectInterfacesAsECUs")]
		public Nullable<bool> Setting_ConnectInterfacesAsECUs { get; set; }
		[XmlIgnore]
		public bool ConnectInterfacesAsECUs
		{
			get { return Setting_ConnectInterfacesAsECUs.Value; }
			set { Setting_ConnectInterfacesAsECUs = value; }
		}




		/// <summary>
		/// is serial port communications active
		/// note: this is 'run mode setting' vs 'prescribed interface setting' below.
		/// In other words, should this app connect to the interfaces we have settings for.
		/// Or ignore all serial communications?
		/// </summary>
		[XmlElement("IsSerialCommsEnabled")]
		public Nullable<bool> Setting_SerialCommsEnabled { get; set; }
		[XmlIgnore]
		public bool IsSerialCommsEnabled
		{
			get { return Setting_SerialCommsEnabled.Value; }
			set { Setting_SerialCommsEnabled = value; }
		}

		/// <summary>
		/// settings to be used when we do map transfer (high speed)
		/// </summary>
		[XmlElement("SerialDefaultMapTransferBaudRate")]
		public Nullable<int> Setting_SerialDefaultMapTransferBaudRate { get; set; }
		/// <summary>
		/// The rate is stored as a raw integer, so values outside the standard table survive a save
		/// and reload.
		/// </summary>
		[XmlIgnore]
		public int SerialDefaultMapTransferBaudRate
		{
			// kindof a hack, the most consistent way to store the rate is as number - correct would be to change all links to use a canned speed selection. Later.
			get { return Setting_SerialDefaultMapTransferBaudRate.Value; }
			set { Setting_SerialDefaultMapTransferBaudRate = value; }
		}
		[XmlIgnore]
		public StandardSerialBaudRate SerialDefaultMapTransferSpeed
		{
			// A rate that is not in the standard table reads back as StandardSerialBaudRate.None
			// rather than throwing.
			get { return SerialPortSettings.GetStandardBaudRateFromSpeed(SerialDefaultMapTransferBaudRate); }
			// Assigning None throws, because only the five listed standard rates map to a number.
			set { SerialDefaultMapTransferBaudRate = SerialPortSettings.GetSpeedFromStandardBaudRate(value); }
		}

		/// <summary>
		/// settings to be used when we do code transfer (much higher speed)
		/// </summary>
		[XmlElement("SerialDefaultCodeTransferBaudRate")]
		public Nullable<int> Setting_SerialDefaultCodeTransferBaudRate { get; set; }
		[XmlIgnore]
		public int SerialDefaultCodeTransferBaudRate
		{
			// kindof a hack, the most consistent way to store the rate is as number - correct would be to change all links to use a canned speed selection. Later.
			get { return Setting_SerialDefaultCodeTransferBaudRate.Value; }
			set { Setting_SerialDefaultCodeTransferBaudRate = value; }
		}
		[XmlIgnore]
		public StandardSerialBaudRate SerialDefaultCodeTransferSpeed
		{
			get { return SerialPortSettings.GetStandardBaudRateFromSpeed(SerialDefaultCodeTransferBaudRate); }
			set { SerialDefaultCodeTransferBaudRate = SerialPortSettings.GetSpeedFromStandardBaudRate(value); }
		}


		/// <summary>
		/// this is a helper method - hopefully one without too many qualifiers, so it MAY be remembered and used in the main tree
		/// - note that it incorporates two stage enabling of the module (comms first, and then the serial segment second)
		/// </summary>
		[XmlIgnore]
		public bool HasSerialCommsActiveSearch
		{
			// Each check below reads a non-nullable accessor, so all the enable flags it uses must
			// have values or this getter throws.
			get
			{
				if (!IsCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				if (!IsSerialCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the serial comms is disabled
				}
				if (SerialPorts.Count == 0)
				{
					return false; // if there are no interfaces to connect, what does setting the policy mean ?
				}
				// typically were we to have an ECU with a specific connection
				// if we did not connect to the interface, we should mark the ECU grayed out
				// but currently taht would look after scan failed (and requries reordering anyway);
				// razz off.
				var serialInterfacesUsable = from el in SerialPorts.Cast<SerialPortSettings>()
				                                 where el.IsEnabled == true
				                                 select el;
				// Only ports whose IsEnabled is true count, so a list that holds only disabled
				// ports behaves like an empty one.
				if (serialInterfacesUsable.Count() == 0)
				{
					return false;	// we are not using any serial interfaces to search.
				}
				return true;	// we have one or greater serial interface enabled, and we are searching it/them.
			}
		}

		/// <summary>
		/// This is a collection of the serial port settings to identify the user specified
		/// serial communication interfaces.
		/// </summary>
		[XmlArray("SerialPorts")]
		[XmlArrayItem("SerialPort")]
		public SerializableLinkedList<SerialPortSettings> SerialPorts { get; set; }






		/// <summary>
		/// do we block the use of USB hardware for communications. Checkbox in communications.
		/// </summary>
		[XmlElement("IsUSBCommsEnabled")]
		public Nullable<bool> Setting_IsUSBCommsEnabled { get; set; }
		[XmlIgnore]
		public bool IsUSBCommsEnabled
		{
			get { return Setting_IsUSBCommsEnabled.Value; }
			set { Setting_IsUSBCommsEnabled = value; }
		}



		/// <summary>
		/// This is a helper method, hopefully remembered and used in the main tree, in order to manage all the possible define/undefine
		/// situations for USB hardware.
		/// </summary>
		[XmlIgnore]
		public bool HasUSBCommsActiveSearch
		{
			// The USB search depends only on the two flags. No device list is consulted.
			get
			{
				if (!IsCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				if (!IsUSBCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				return true;
			}
		}


		/// <summary>
		/// do we use any CAN hardware, like PCAN
		/// </summary>
		[XmlElement("IsCANCommsEnabled")]
		public Nullable<bool> Setting_IsCANCommsEnabled { get; set; }
		[XmlIgnore]
		public bool IsCANCommsEnabled
		{
			get { return Setting_IsCANCommsEnabled.Value; }
			set { Setting_IsCANCommsEnabled = value; }
		}

		/// <summary>
		/// this is a helper method, hopefully remembered and used in the main tree, in order to manage all the possible define/undefine
		/// situations for CAN hardware.
		/// </summary>
		[XmlIgnore]
		public bool HasCANCommsActiveSearch
		{
			get
			{
				// CAN is gated by the overall comms flag, the USB flag and the CAN flag in turn,
				// so disabling USB also disables the CAN search.
				if (!IsCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				if (!IsUSBCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the CAN comms is disabled
				}
				if (!IsCANCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				// typically were we to have a CAN ECU with a specific connection
				// if we did not connect to the interface, we would not
				// want to have tried to look for a CAN channels

				
				if (CANChannels.Count == 0)
				{
					return false; // if there are no interfaces to connect, what does setting the policy mean ?
				}
				// Every CAN channel in the list must have IsEnabled set, or reading the value
				// throws.
				var serialInterfacesUsable = from el in CANChannels.Cast<CANChannelSettings>()
				                                 where el.IsEnabled == true
				                                 select el;
				if (serialInterfacesUsable.Count() == 0)
				{
					return false;	// we are not using any serial interfaces to search.
				}
				
				return true;	// we have one or greater serial interface enabled, and we are searching it/them.
			}
		}

		/// <summary>
		/// do we have multiple CAN channels, and specification where we want to use
		/// multiple CAN channels for TQ/OQ, or Map Slews.
		/// </summary>
		[XmlIgnore]
		public bool IsMultipleCANActive
		{
			// This uses the same gating as HasCANCommsActiveSearch, but it needs at least two
			// enabled channels rather than one.
			get
			{
				// helper method to determine if multiple channels are active
				// so that the ECUs can change their behaviour
				if (!IsCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				if (!IsUSBCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the CAN comms is disabled
				}
				if (!IsCANCommsEnabled)
				{
					return false;	// we will not be searching for anything for altering comms opening, when the comms is disabled
				}
				if (CANChannels.Count == 0)
				{
					return false; // if there are no CAN channels, to switch to use it.
				}
				var serialInterfacesUsable = from el in CANChannels.Cast<CANChannelSettings>()
				                                 where el.IsEnabled == true
				                                 select el;
				// For example, three channels with only one enabled still gives false.
				if (serialInterfacesUsable.Count() < 2)
				{
					return false;	// we are not using any serial interfaces to search.
				}
				return true;	// we a. allow CAN, b. have more than one channel enabled, Multiple CAN on.
			}
		}



		/// <summary>
		/// Multiple of these.
		/// This is is the settings for CAN channels on all multiple-CAN-channel interfaces.
		/// </summary>
		[XmlArrayItem("CANChannel")]
		[XmlArray("CANChannels")]
		public SerializableLinkedList<CANChannelSettings> CANChannels { get; set; }



		/// <summary>
		/// Init the settings classes
		/// Contstructor.
		/// </summary>
		public CommunicationSettings()
		{
			// Both lists start empty rather than null, so Count and merge loops work on a freshly
			// constructed instance.
			SerialPorts = new SerializableLinkedList<SerialPortSettings>();
			CANChannels = new SerializableLinkedList<CANChannelSettings>();
		}

		/// <summary>
		/// Get the settings of the named serial port.
		/// </summary>
		/// <returns>may return NULL for unknown portname</returns>
		public SerialPortSettings GetSerialPortSettings(string portname)
		{
			// A null or empty name is treated as unknown rather than matched.
			if (string.IsNullOrEmpty(portname))
			{
				return null;	// we shouldnt even enter a null ambigious port here.
			}
			// The lookup name is normalised but stored names are compared as they are, so a match
			// needs the stored Name in the same normalised form.
			portname = SerialDevice.NormaliseSerialPortName(portname);	// upper cases etc

			var matches = from SerialPortSettings e in this.SerialPorts
			              where e.Name == portname
			              select e;
			// When several entries share a name, only the first one in list order is returned.
			if (matches.Count() == 0)
			{
				return null;
			}
			return matches.First();

		}

		/// <summary>
		/// Get the CANchannelsettings  (settings class within the communicationsetttings class) that
		/// is attributed to the CANchannel we are using.
		/// - the may have been timing issues with this in previous iterations
		/// </summary>
		/// <param name="canid"></param>
		/// <returns></returns>
		public CANChannelSettings GetCANChannelSettings(CANIdRecord canid)
		{
			// This overload only matches channels flagged as extended-ID, whatever the record
			// itself says.
			if (canid == null)
			{
				return null;
			}
			var matches = from CANChannelSettings e in this.CANChannels
			              where (e.TransmitId == canid.TransmitId && e.RecieveId == canid.RecieveId && e.IsExtendedId == true)
			              select e;
			if (matches.Count() == 0)
			{
				return null;
			}
			return matches.First();
		}

		/// <summary>
		/// over load according to my CANId tunnel representation
		/// </summary>
		public CANChannelSettings GetCANChannelSettings(int txid, int rxid, bool extended)
		{
			// The match needs transmit ID, receive ID and extended flag all to be equal, which is
			// the same key Merge uses to pair channels.
			var matches = from CANChannelSettings e in this.CANChannels
			              where (e.TransmitId == txid && e.RecieveId == rxid && e.IsExtendedId == extended)
			              select e;
			if (matches.Count() == 0)
			{
				return null;
			}
			return matches.First();
		}

		/// <summary>
		/// Add a serial port setting to the list
		/// </summary>
		public SerialPortSettings AddSerialPort(string name, bool enable)
		{
			SerialPortSettings n = new SerialPortSettings();
			// The new entry is appended even when its name duplicates an existing port, so
			// duplicates are possible.
			n.Set(name, enable);	// fault handling is done below here...
			this.SerialPorts.AddLast(n);
			return n;
		}

		/// <summary>
		/// Add a serial port setting to the list, by port number
		/// </summary>
		public SerialPortSettings AddSerialPort(int portnumber, bool enable)
		{
			SerialPortSettings n = new SerialPortSettings();
			// A port number below 1 throws inside Set before the entry is added, leaving the list
			// unchanged.
			n.Set(portnumber, enable);	// fault handling is done below here...
			this.SerialPorts.AddLast(n);
			return n;
		}

		/// <summary>
		/// helper method to build a CAN channel list with correct semantics
		/// </summary>
		/// <param name="channelnumber"></param>
		/// <param name="userrate"></param>
		/// <returns></returns>
		public CANChannelSettings AddCANChannel(int channelnumber, UserCANBaudRate userrate, bool enabled)
		{
			CANChannelSettings n = new CANChannelSettings();
			n.Set(channelnumber, userrate, enabled);
			this.CANChannels.AddLast(n);
			return n;
		}
		public CANChannelSettings AddCANChannel(int channelnumber, CANBaudRate userrate, bool enabled)
		{
			CANChannelSettings n = new CANChannelSettings();
			n.Set(channelnumber, userrate, enabled);
			this.CANChannels.AddLast(n);
			return n;
		}

		/// <summary>
		/// Do a low level merge of another CommunicationSettings instance
		/// into this one.
		/// basically mucks about with the internal lists and cherry picks
		/// non-default (and non-null) values.
		/// </summary>
		/// <param name="other"></param>
		public void Merge(CommunicationSettings other)
		{
			// A null higher level leaves this instance unchanged.
			if (other == null)
			{	// some fundamental limit that we do not test or modify.
				return;
			}

			// basic simple settings properties to merge
			if (other.Setting_ConnectInterfacesAsECUs.HasValue)
				Setting_ConnectInterfacesAsECUs = other.Setting_ConnectInterfacesAsECUs;

			if (other.Setting_IsCANCommsEnabled.HasValue)
				Setting_IsCANCommsEnabled = other.Setting_IsCANCommsEnabled;

			if (other.Setting_IsCommsEnabled.HasValue)
				Setting_IsCommsEnabled = other.Setting_IsCommsEnabled;

			if (other.Setting_IsUSBCommsEnabled.HasValue)
				Setting_IsUSBCommsEnabled = other.Setting_IsUSBCommsEnabled;

			if (other.Setting_SerialCommsEnabled.HasValue)
				Setting_SerialCommsEnabled = other.Setting_SerialCommsEnabled;

			if (other.Setting_SerialDefaultCodeTransferBaudRate.HasValue)
				Setting_SerialDefaultCodeTransferBaudRate = other.Setting_SerialDefaultCodeTransferBaudRate;

			if (other.Setting_SerialDefaultMapTransferBaudRate.HasValue)
				Setting_SerialDefaultMapTransferBaudRate = other.Setting_SerialDefaultMapTransferBaudRate;

			// list stuff

			var ocp = other.SerialPorts.First;
			while (ocp != null)
			{	// attempt to locate this one in the list
				// A higher-level entry with a null name never matches, so it is always appended.
				SerialPortSettings locate = this.GetSerialPortSettings(ocp.Value.Name);
				if (locate == null)
				{	// if we havent found it - add it!
					this.SerialPorts.AddLast(ocp.Value);
				}
				else
				{	// make a tolerant merge between them...
					locate.Merge(ocp.Value);
				}
				ocp = ocp.Next;
			}

			var ecpa = other.CANChannels.First;
			while (ecpa != null)
			{	// attempt to locate this one in the list
				// CAN channels are paired on transmit ID, receive ID and extended flag, with any
				// other fields merged on a match.
				CANChannelSettings locate = this.GetCANChannelSettings(ecpa.Value.TransmitId, ecpa.Value.RecieveId, ecpa.Value.IsExtendedId);
				if (locate == null)
				{	// if we havent found it - add it!
					// The appended channel is the other instance's object, so later changes to it
					// affect both trees.
					this.CANChannels.AddLast(ecpa.Value);
				}
				else
				{	// make a tolerant merge between them...
					locate.Merge(ecpa.Value);
				}
				ecpa = ecpa.Next;
			}

		}

	}



}
