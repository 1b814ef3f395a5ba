/*
 * Legacy trigger modes, in the same order as OscilloscopeTriggerMode.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigScopeTriggerMode
	{
		Auto,
		Normal,
		Single
	}
}
