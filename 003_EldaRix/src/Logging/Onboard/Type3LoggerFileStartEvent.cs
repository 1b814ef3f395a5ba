/*
 * Reasons a Type 3 log file starts, implicitly numbered 0 to 12, so reordering shifts later codes.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerFileStartEvent
    {
        None,
        SystemReset,
        SystemFastReset,
        InternalReset,
        InternalFastReset,
        Logging,
        Resume,
        ToolStop,
        MemoryBusy,
        DataChange,
        Wrap,
        SystemResetFullUnsign,
        SystemResetFullSign
    }
}
