/*
 * Fast is 0 here, but DigitalMultimeterMeasurementRateMode orders these rates oppositely after
 * None.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigDMMMeasurementRate
	{
		Fast,
		Medium,
		Slow
	}
}
