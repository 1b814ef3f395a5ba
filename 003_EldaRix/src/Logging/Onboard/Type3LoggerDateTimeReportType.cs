/*
 * Date and time formats for Type 3 reports, with None first.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerDateTimeReportType
    {
        None,
        ISODateTimeString,
        ISODateTimeFormat,
        SecondOffset,
        TimeOffset,
    }
}
