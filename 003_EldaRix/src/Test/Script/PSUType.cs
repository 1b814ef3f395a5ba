/*
 * PSU kinds for scripts, implicitly numbered 0 to 3.
 */
namespace EldaRix.Test.Script
{
	public enum PSUType
	{
		TTISerial,
		EAPS2000B,
		EAPS9500_COM,
		EAPS9500_NET
	}
}
