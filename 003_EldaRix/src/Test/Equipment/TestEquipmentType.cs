/*
 * Test equipment kinds; None is zero and so the default.
 */
namespace EldaRix.Test.Equipment
{
	public enum TestEquipmentType
	{
		None,
		ECUSystem,
		DalreTorSimulator
	}
}
