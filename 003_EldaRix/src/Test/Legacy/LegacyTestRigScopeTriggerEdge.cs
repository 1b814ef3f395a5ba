/*
 * Trigger edge for the legacy rig scope, with Rising at 0.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigScopeTriggerEdge
	{
		Rising,
		Falling
	}
}
