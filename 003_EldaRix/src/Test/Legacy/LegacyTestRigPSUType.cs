/*
 * PSU kinds for legacy rigs; one member, which is also the default.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigPSUType
	{
		TTI
	}
}
