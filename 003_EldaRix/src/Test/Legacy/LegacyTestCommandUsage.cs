/*
 * Usage categories for legacy test commands, implicitly numbered 0 to 15 from Sleep to
 * HardwareCommand.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestCommandUsage
	{
		Sleep,
		Control,
		TestVariableSetup,
		HardwareSetup,
		HardwareSearch,
		UserInterface,
		Action,
		EndAction,
		Measure,
		Test,
		MeasureAndTest,
		ActionAndTest,
		Analysis,
		EndMeasureAndSaveData,
		EndMeasureAndAnalyze,
		HardwareCommand
	}
}
