/*
 * CRC methods for scripts; a single member, which is also the default.
 */
namespace EldaRix.Test.Script
{
	public enum CRCCalcuationMethod
	{
		MBEXC2000_CRC32
	}
}
