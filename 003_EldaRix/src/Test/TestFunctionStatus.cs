/*
 * Test function states: None at 0, then Pending, the results and the stops.
 */
namespace EldaRix.Test
{
	public enum TestFunctionStatus
	{
		None,
		Pending,
		Pass,
		Fail,
		Skipped,
		Aborted,
		Stopped
	}
}
