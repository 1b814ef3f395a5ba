/*
 * Type 3 channel modes, numbered 0 to 3 in the same order as DataLoggerChannelMode.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerChannelMode
    {
        Instant,
        Mean,
        MinSeen,
        MaxSeen
    }
}
