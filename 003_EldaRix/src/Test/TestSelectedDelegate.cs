/*
 * Callback that receives the TestItem that was selected.
 */
namespace EldaRix.Test
{
	public delegate void TestSelectedDelegate(TestItem item);
}
