/*
 * Callback that takes the TestGroup when a new group appears.
 */
namespace EldaRix.Test
{
	public delegate void TestNewGroupDelegate(TestGroup group);
}
