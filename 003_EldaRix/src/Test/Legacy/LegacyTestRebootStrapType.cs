/*
 * Two reboot strap kinds for legacy tests, with XC at 0.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRebootStrapType
	{
		XC,
		CS
	}
}
