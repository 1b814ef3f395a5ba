/*
 * Generator waveforms; one Sawtooth member, unlike the legacy enum's two ramps.
 */
namespace EldaRix.Test.Model
{
	public enum FunctionGeneratorWaveformType
	{
		Sine,
		Square,
		Triangle,
		Sawtooth
	}
}
