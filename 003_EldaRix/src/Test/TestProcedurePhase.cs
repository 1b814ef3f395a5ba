/*
 * Procedure phases: Default at 0, then Init and Cleanup.
 */
namespace EldaRix.Test
{
	public enum TestProcedurePhase
	{
		Default,
		Init,
		Cleanup
	}
}
