/*
 * Logging intervals from 1 ms to 1 hour, numbered implicitly from 0 in ascending order.
 */
namespace EldaRix.LinearLogger
{
    public enum UserInterval
    {
        /// <summary>
        /// Every member starts with an underscore because C# identifiers cannot begin with a digit.
        /// </summary>
        _1ms,
        _2ms,
        _4ms,
        _5ms,
        _10ms,
        _20ms,
        _25ms,
        _50ms,
        _100ms,
        _200ms,
        _250ms,
        _500ms,
        _1s,
        _2s,
        _4s,
        _5s,
        _10s,
        _15s,
        _20s,
        _30s,
        _1min,
        _2min,
        _4min,
        _5min,
        _10min,
        _15min,
        _20min,
        _30min,
        _1hour
    }
}
