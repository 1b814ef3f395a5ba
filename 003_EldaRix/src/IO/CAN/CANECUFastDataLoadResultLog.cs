/*
 * Maps the XML log that the external download process writes and that fdprocess_Exited reads back.
 * The enum values are stored as integers, and DeviceResult is stored as eight hex digits.
 */
namespace EldaRix.IO.CAN
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;

	using EldaRix.Collections;

	[XmlRoot("mclFastDownloadLog")]
	public class CANECUFastDataLoadResultLog
	{
		[XmlIgnore]
		public CANECUFastDataLoadProcessResult Result { get; set; }

		[XmlElement("result")]
		public int ResultValue 
		{ 
			get { return (int)this.Result; }
			set { this.Result = (CANECUFastDataLoadProcessResult)value; }
		}

		[XmlElement("message")]
		public string Message { get; set; }

		/// <summary>
		/// A public field rather than a property, and it is initialised in the constructor so that
		/// an empty errorTrace still yields a list.
		/// </summary>
		[XmlArray("errorTrace")]
		[XmlArrayItem("errorMessage")]
		public SerializableLinkedList<string> ErrorMessages;

		[XmlElement("retryIncidents")]
		public UInt32 RetryIncidents { get; set; }

		[XmlElement("numberRead")]
		public UInt32 NumberBytesRead { get; set; }

		[XmlElement("totalBytes")]
		public UInt32 TotalBytes { get; set; }

		[XmlElement("timeElapsed")]
		public UInt32 TimeElapsed { get; set; }

		[XmlIgnore]
		public DeviceResult DeviceResult { get; set; }

		[XmlElement("deviceResult")]
		public string DeviceResultString
		{
			// Formats as eight uppercase hex digits with no prefix; a value of 0x1A is written as
			// 0000001A.
			get { return ((UInt32)this.DeviceResult).ToString("X08"); }
			// Parses base 16 into an int. Digits with the top bit set, such as FFFFFFFF, give a
			// negative int whose bits then pass to the enum unchanged.
			set { this.DeviceResult = (DeviceResult)Convert.ToInt32(value, 16); }
		}

		public CANECUFastDataLoadResultLog()
		{
			this.ErrorMessages = new SerializableLinkedList<string>();
		}
	}
}
