/*
 * LED colours for legacy tests; Red is 0 and the default.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestLedColour
	{
		Red,
		Yellow,
		Green
	}
}
