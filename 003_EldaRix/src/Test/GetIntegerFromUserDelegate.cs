/*
 * Asks for an integer between min and max; initial may be null.
 */
namespace EldaRix.Test
{
	public delegate int GetIntegerFromUserDelegate(string message, int min, int max, int? initial);
}
