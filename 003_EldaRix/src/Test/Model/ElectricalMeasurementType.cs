/*
 * Kinds of electrical measurement, with None at 0 as the default.
 */
namespace EldaRix.Test.Model
{
	public enum ElectricalMeasurementType
	{
		None,
		DCVoltage,
		ACVoltage,
		DCCurrent,
		ACCurrent,
		Resistance,
		Frequency
	}
}
