/*
 * Multimeter rate modes: None at 0, then Slow up to Fast.
 */
namespace EldaRix.Test.Model
{
	public enum DigitalMultimeterMeasurementRateMode
	{
		None,
		Slow,
		Medium,
		Fast
	}
}
