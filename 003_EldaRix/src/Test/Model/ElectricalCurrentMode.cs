/*
 * Current type for measurements: None, DC or AC, with None as the default.
 */
namespace EldaRix.Test.Model
{
	public enum ElectricalCurrentMode
	{
		None,
		DC,
		AC
	}
}
