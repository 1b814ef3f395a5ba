/*
 * Scope trigger edge with Rising at 0, matching the legacy edge enum.
 */
namespace EldaRix.Test.Model
{
	public enum OscilloscopeTriggerDirection
	{
		Rising,
		Falling
	}
}
