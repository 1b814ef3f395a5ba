/*
 * Values from legacy scope analysis, implicitly numbered 0 to 16; from index 7 on, each voltage is
 * followed by its matching time.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigScopeAnalysisVariable
	{
		OnVoltageAverage,
		OnTime,
		FlybackMaxVoltage,
		ClampingVoltageAverage,
		LowAverageVoltage,
		HighAverageVoltage,
		HighTime,
		AverageVoltage_PrePulseOff,
		Time_PrePulseOff,
		AverageVoltage_Pre,
		Time_Pre,
		MaximumVoltage_Boost,
		Time_Boost,
		AverageVoltage_Pull,
		Time_Pull,
		AverageVoltage_Hold,
		Time_Hold
	}
}
