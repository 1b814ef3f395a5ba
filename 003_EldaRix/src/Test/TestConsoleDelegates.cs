/*
 * Two callbacks with the same signature, each taking a console line model.
 */
namespace EldaRix.Test
{
	public delegate void TestConsoleNewItemDelegate(TestConsoleLineModel line);
	public delegate void TestConsoleLineUpdateDelegate(TestConsoleLineModel line);
}
