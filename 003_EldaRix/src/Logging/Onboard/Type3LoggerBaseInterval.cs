/*
 * Two base intervals: 0 for five milliseconds, 1 for ten.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerBaseInterval
    {
        FiveMilliseconds = 0, TenMilliseconds = 1
    }
}
