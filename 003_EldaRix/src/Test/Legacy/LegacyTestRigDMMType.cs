/*
 * Two multimeter kinds for legacy test rigs, numbered 0 and 1.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigDMMType
	{
		Fluke,
		StingRay
	}
}
