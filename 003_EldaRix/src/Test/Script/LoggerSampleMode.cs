/*
 * Script sample modes, ordered like DataLoggerChannelMode from Instant to MaxSeen.
 */
namespace EldaRix.Test.Script
{
	public enum LoggerSampleMode
	{
		Instant,
		Average,
		MinSeen,
		MaxSeen
	}
}
