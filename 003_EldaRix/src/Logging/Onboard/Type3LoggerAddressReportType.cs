/*
 * Address reporting options for Type 3 reports, with None at 0.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerAddressReportType
    {
        None = 0,
        OffsetOnly,
        FileAndOffset
    }
}
