/*
 * Script comparisons EQ to GTEQ, ordered like LegacyTestValueComparison.
 */
namespace EldaRix.Test.Script
{
	public enum TestScriptComparison
	{
		EQ,
		NEQ,
		LT,
		GT,
		LTEQ,
		GTEQ
	}
}
