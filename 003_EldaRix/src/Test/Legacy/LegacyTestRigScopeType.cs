/*
 * Two scope kinds for legacy rigs, numbered 0 and 1.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigScopeType
	{
		PicoScope,
		StingRay
	}
}
