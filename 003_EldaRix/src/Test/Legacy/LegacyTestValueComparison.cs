/*
 * Legacy comparisons, ordered like TestScriptComparison, so the values line up.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestValueComparison
	{
		Equal,
		NotEqual,
		LessThan,
		MoreThan,
		LessThanOrEqual,
		MoreThanOrEqual
	}
}
