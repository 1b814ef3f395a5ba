/*
 * Search progress callback taking a sender, a message, and current and total counts as doubles.
 */
namespace EldaRix.Test.Database
{
	public delegate void SearchProgressDelegate(object sender, string message, double current, double total);
}
