/*
 * Suspend and resume reporting: None, Mark or NewFile, with None at 0.
 */
namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerReportSuspendResumeMode
    {
        None,
        Mark,
        NewFile
    }
}
