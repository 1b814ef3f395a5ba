/*
 * Waveforms for the legacy rig SIG, from Sine at 0 to SawToothRampDown.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestRigSIGWaveform
	{
		Sine,
		Square,
		Triangle,
		SawToothRampUp,
		SawToothRampDown
	}
}
