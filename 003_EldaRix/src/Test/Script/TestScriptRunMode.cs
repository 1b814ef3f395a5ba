/*
 * Script run modes: Single at 0, or Continuous.
 */
namespace EldaRix.Test.Script
{
	public enum TestScriptRunMode
	{
		Single,
		Continuous
	}
}
