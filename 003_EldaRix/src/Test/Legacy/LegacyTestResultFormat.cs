/*
 * Result formats for legacy tests: float, hex or string, Float first.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestResultFormat
	{
		Float,
		Hex,
		String
	}
}
