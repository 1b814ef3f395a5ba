/*
 * Kinds of test script item, with None as the zero default.
 */
namespace EldaRix.Test.Database.Script
{
	public enum TestScriptItemType
	{
		None,
		Legacy,
		ModernCoded,
		ModernScripted,
		ModernPackage
	}
}
