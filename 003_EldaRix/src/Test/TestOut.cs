/*
 * Test output categories: Default at 0, then Good, Debug, Bad and Abort.
 */
namespace EldaRix.Test
{
	public enum TestOut
	{
		Default,
		Good,
		Debug,
		Bad,
		Abort
	}
}
