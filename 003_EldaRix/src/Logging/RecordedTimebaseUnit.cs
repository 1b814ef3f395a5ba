/*
 * Time units from Microseconds at 0 up to Hours at 4.
 */
namespace EldaRix.Logging
{
    public enum RecordedTimebaseUnit
    {
        Microseconds = 0,
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }
}
