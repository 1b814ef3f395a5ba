/*
 * Progress callback whose total comes before current, the reverse of SearchProgressDelegate.
 */
namespace EldaRix.Test
{
	public delegate void TestProgressDelegate(string activity, double total, double current);
}
