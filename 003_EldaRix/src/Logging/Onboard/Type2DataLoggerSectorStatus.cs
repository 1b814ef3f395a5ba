/*
 * Sector states 0 to 2, with Invalid at -1 outside that range.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type2DataLoggerSectorStatus
    {
        Invalid = -1,
        Empty = 0,
        Active = 1,
        Used = 2
    }
}
