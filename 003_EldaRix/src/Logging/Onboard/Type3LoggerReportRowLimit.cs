/*
 * Row limits for Type 3 reports; Million is 0, the default.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type3LoggerReportRowLimit
    {
        Million = 0,
        Legacy65K = 1,
        NoLimit = 2
    }
}
