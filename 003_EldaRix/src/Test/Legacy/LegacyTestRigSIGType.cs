/*
 * Legacy rig SIG kinds; a single member, which is also the default.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigSIGType
	{
		FG100
	}
}
