/*
 * Scope kinds for scripts; one member, which is also the default.
 */
namespace EldaRix.Test.Script
{
	public enum ScopeType
	{
		Pico2000
	}
}
