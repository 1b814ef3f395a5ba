/*
 * Equality-only comparison whose values match LegacyTestValueComparison's first two.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestSimpleComparison
	{
		Equal,
		NotEqual
	}
}
