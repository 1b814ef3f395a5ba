/*
 * Shapes that logger analysis may report; Init is 0, the default, before Unknown.
 */
namespace EldaRix.Test.Script
{
	public enum LoggerAnalysisWaveform
	{
		Init,
		Unknown,
		Constant,
		LinearRampUp,
		LinearRampDown,
		LinearSawtoothUp,
		LinearSawtoothDown
	}
}
