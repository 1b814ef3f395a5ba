/*
 * Parses the semicolon-separated text of a device advert into protocol, function, software kind,
 * node index, class identifier and serial number.
 */
using System;
using EldaRix.Identifiers;

namespace EldaRix.IO.Ethernet
{
	public class RENTEVANDeviceAdvert
	{
		public RENTEVANEthernetProtocol Protocol {get; protected set;}
		public bool IsApplicationSoftware {get; protected set;}
		public DeviceClassIdentifier Identifier {get; protected set;}
		public int NodeIndex {get; protected set;}
		public DeviceFunction Function {get; protected set;}
		public int SerialNumber {get; protected set;}
		/// <summary>
		/// Needs at least six fields, and field 0 must be "~TC". Field 1 picks the function, and an
		/// unknown code leaves None; field 2 equal to "A" marks application software. For example,
		/// fields ~TC, LOG, A, 3, an identifier and 1234 give DataLogger, application software,
		/// node 3 and serial 1234. Too few fields or non-numeric numbers throw.
		/// </summary>
		public RENTEVANDeviceAdvert(string data)
		{
			string[] params_ = data.Split(new char[]{';'});
			if(params_[0] != "~TC")
			{
				throw new Exception("RENTEVANDeviceAdvert() - Unhandled protocol. Must start with string ~TC");
			}
			Protocol = RENTEVANEthernetProtocol.TCPIP;
			Function = DeviceFunction.None;
			switch(params_[1])
			{
				case "ECU":
					Function = DeviceFunction.ECU;
					break;
				case "CAN":
					Function = DeviceFunction.CANInterface;
					break;
				case "LOG":
					Function = DeviceFunction.DataLogger;
					break;
				case "DIS":
					Function = DeviceFunction.DriverDisplay;
					break;
				case "LAM":
					Function = DeviceFunction.LambdaMeter;
					break;
				case "GWM":
					Function = DeviceFunction.GatewayModule;
					break;
				case "POT":
					Function = DeviceFunction.MappingBox;
					break;
				case "SUB":
					Function = DeviceFunction.SubECU;
					break;
				case "PRG":
					Function = DeviceFunction.ChipProgrammer;
					break;
			}
			IsApplicationSoftware = false;
			if(params_[2] == "A")
			{
				IsApplicationSoftware = true;
			}
			NodeIndex = Convert.ToInt32(params_[3]);
			Identifier = new DeviceClassIdentifier(params_[4]);
			SerialNumber = Convert.ToInt32(params_[5]);
		}
		/// <summary>
		/// Turns any exception from the constructor into null, so callers test for null instead of
		/// catching.
		/// </summary>
		public static RENTEVANDeviceAdvert TryParse(string data)
		{
			try
			{
				return new RENTEVANDeviceAdvert(data);
			}
			catch
			{
				return null;
			}
		}
	}
}
