/*
 * Channel sampling modes for onboard loggers, implicitly numbered 0 to 3.
 */
namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerChannelMode
    {
        Instant,
        Mean,
        MinSeen,
        MaxSeen
    }
}
