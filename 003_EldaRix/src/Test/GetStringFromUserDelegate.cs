/*
 * Asks for a string, given initial text, length bounds and a regex.
 */
namespace EldaRix.Test
{
	public delegate string GetStringFromUserDelegate(string message, string inittext, int minchar, int maxchar, string regex);
}
