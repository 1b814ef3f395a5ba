/*
 * Parameterless callback that returns nothing, used when a test completes.
 */
namespace EldaRix.Test
{
	public delegate void TestCompleteDelegate();
}
