/*
 * Test command kinds named in lower case, as ToString returns them.
 */
namespace EldaRix.Test.Script
{
	public enum TestCommandType
	{
		digon,
		digoff,
		pwm,
		crank,
		analog,
		servo
	}
}
