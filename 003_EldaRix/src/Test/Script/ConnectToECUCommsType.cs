/*
 * Ways for scripts to connect to an ECU, with None first.
 */
namespace EldaRix.Test.Script
{
	public enum ConnectToECUCommsType
	{
		None,
		Serial,
		USB,
		USBToCAN
	}
}
