/*
 * Scope trigger modes Auto, Normal and Single, numbered 0 to 2.
 */
namespace EldaRix.Test.Model
{
	public enum OscilloscopeTriggerMode
	{
		Auto,
		Normal,
		Single
	}
}
