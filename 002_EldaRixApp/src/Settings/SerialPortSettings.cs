using EldaRix.IO.Serial;
using System;
using System.Linq;
using System.Xml.Serialization;
using EldaRix.Settings;

namespace EldaRix.App.Settings
{
	/// <summary>
	/// This is an individual structure containing
	/// an individual serial interface name, and its associated
	/// settings, most notably the ecu link baud rate
	/// 
	/// the next steps for this class are tyo formalise an actual
	/// port configuration, and seperate the Serial-Realtime attributed
	/// baudrate (and coupled choices) out, so that they can be
	/// treated more like the CANBAudRate class
	/// </summary>
	[XmlRoot("SerialPortSettings")]
	public class SerialPortSettings : SettingsNode, IComparable<SerialPortSettings>
	{
		/// <summary>
		/// the port name
		/// ie: "COM4"
		/// 
		/// Can use :System.IO.Ports.SerialPort.GetPortNames()
		/// </summary>
		[XmlElement("Name")]
		public string Name { get; set; }

		/// <summary>
		/// whether this port is enabled for detection processing
		/// ie: we dont accidentally highlight ecu1 on the interface it is plugged in, but ecu1/com6 
		/// can specifically disable COM6 (internal serial port), so that the default action of extraction
		/// 'any serial port' based on the ECU address and this setting would skip checking COM6.
		/// </summary>
		[XmlElement("IsEnabled")]
		public Nullable<bool> Setting_IsEnabled { get; set; }
		[XmlIgnore]
		public bool IsEnabled
		{
			// This throws if IsEnabled was never set, which matters for the LINQ filters over
			// SerialPorts.
			get { return Setting_IsEnabled.Value; }
			set { Setting_IsEnabled = value; }
		}

		/// <summary>
		/// The ecu baud rate
		/// 
		/// this is really the realtime link
		/// which can be setup "early" in the comms cycle - before
		/// having to establish the higher speed map or code
		/// infrastructure.
		/// 
		/// This may only be stop/start enforced
		/// </summary>
		[XmlElement("DefaultRealtimeBaudRate")]
		public Nullable<int> Setting_DefaultRealtimeBaudRate { get; set; }
		[XmlIgnore]
		public int DefaultRealtimeBaudRate
		{
			// kindof a hack, the most consistent way to store the rate is as number - correct would be to change all links to use a canned speed selection. Later.
			get { return Setting_DefaultRealtimeBaudRate.Value; }
			set { Setting_DefaultRealtimeBaudRate = value; }
		}

		/// <summary>
		/// the default ECU speed - the realtime one. Note: this can be used to select factory built settings
		/// </summary>
		[XmlIgnore]
		public StandardSerialBaudRate DefaultRealtimeSpeed
		{
			// A nonstandard stored rate maps to None. Assigning None back throws.
			get { return GetStandardBaudRateFromSpeed(this.DefaultRealtimeBaudRate); }
			set { DefaultRealtimeBaudRate = GetSpeedFromStandardBaudRate(value); }
		}

		/// <summary>
		/// Number of port - reduced from the com10 in registry behaviour...
		/// </summary>
		[XmlIgnore]
		public int StandardPortNumber
		{
			// Names that cannot be parsed give -1, which CompareTo sorts to the end.
			get { return SerialDevice.SerialPortNumberFromName(this.Name); }
			set
			{
				// Port numbers start at 1. For example, 3 becomes the name "COM3".
				if (value < 1)
				{
					throw new Exception("SerialPortSetting.PortNumber invalid number.");
				}
				this.Name = string.Format("COM{0}",value);
			}
		}

		/// <summary>
		/// helper method
		/// </summary>
		/// <param name="name"></param>
		/// <param name="enable"></param>
		public void Set(string name, bool enable)
		{
			this.Name = name;
			this.IsEnabled = enable;
		}

		/// <summary>
		/// Overload to permit setting by port number only.
		/// </summary>
		/// <param name="portnumber"></param>
		/// <param name="enable"></param>
		public void Set(int portnumber, bool enable)
		{
			// This replaces Name entirely with the "COM" plus number form.
			this.StandardPortNumber = portnumber;
			this.IsEnabled = enable;
		}

		/// <summary>
		/// translation methodology
		/// </summary>
		/// <param name="stdspeed"></param>
		/// <returns></returns>
		public static int GetSpeedFromStandardBaudRate(StandardSerialBaudRate stdspeed)
		{
			switch (stdspeed)
			{
				case StandardSerialBaudRate.Baud4800:
					return 4800;
				case StandardSerialBaudRate.Baud9600:
					return 9600;
				case StandardSerialBaudRate.Baud19200:
					return 19200;
				case StandardSerialBaudRate.Baud38400:
					return 38400;
				case StandardSerialBaudRate.Baud57600:
					return 57600;
				// This covers None and any value not listed above.
				default:
					throw new Exception("Cannot specify None as parameter in GetStandardRateFromRate");
			}
		}

		/// <summary>
		/// translation methodology
		/// </summary>
		/// <param name="speed"></param>
		/// <returns></returns>
		public static StandardSerialBaudRate GetStandardBaudRateFromSpeed(int speed)
		{
			switch (speed)
			{
				case 4800:
					return StandardSerialBaudRate.Baud4800;
				case 9600:
					return StandardSerialBaudRate.Baud9600;
				case 19200:
					return StandardSerialBaudRate.Baud19200;
				case 38400:
					return StandardSerialBaudRate.Baud38400;
				case 57600:
					return StandardSerialBaudRate.Baud57600;
				// Unlisted speeds, for example 115200, fall back to None here instead of throwing.
				default:
					return StandardSerialBaudRate.None;
			}
		}

		/// <summary>
		/// Comparison operator to permit reordering of interfaces into lower/higher port number displays
		/// (ie: com1 followed by com2 by com3 etc)
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(SerialPortSettings other)
		{
			if (other == null) throw new Exception("CompareTo() on SerialPortSettings, null comparison.");	// should not occur
			int pna = this.StandardPortNumber;
			// When both port numbers are -1 this returns 1 both ways round, so the order among
			// unparsable names is not stable.
			if (pna == -1)
			{
				return 1;	// if 'this' is nan, it goes to the end of the list
			}
			int pnb = other.StandardPortNumber;
			if (pnb == -1)
			{
				return -1;	// if 'other' is nan, this goes at the start.
			}
			if (pna < pnb)
				return -1;
			if (pna > pnb)
				return 1;
			return 0;
		}


		/// <summary>
		/// merge methodology
		/// </summary>
		public void Merge(SerialPortSettings other)
		{
			if (other == null)
				return;

			// The name is overwritten too, although Merge callers pair entries by that same name.
			if (other.Name != null)
				Name = other.Name;

			if (other.Setting_DefaultRealtimeBaudRate.HasValue)
				Setting_DefaultRealtimeBaudRate = other.Setting_DefaultRealtimeBaudRate;

			if (other.Setting_IsEnabled.HasValue)
				Setting_IsEnabled = other.Setting_IsEnabled;

		}


	}
}
