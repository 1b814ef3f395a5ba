/*
 * Channel reduction modes, with separate signed and unsigned extremes.
 */
namespace EldaRix.LinearLogger
{
    public enum ChannelMode
    {
        Instant = 0,
        Mean,
        MinSeenUnsigned,
        MaxSeenUnsigned,
        MinSeenSigned,
        MaxSeenSigned
    }
}
