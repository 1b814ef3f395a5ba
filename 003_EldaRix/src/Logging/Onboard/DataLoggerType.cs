/*
 * Explicit codes; Unknown is 0xEE, so default(DataLoggerType) is Type1.
 */
namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerType
    {
        Unknown = 0xEE,
        Type1 = 0x00,
        Type2 = 0x99,
        Type3 = 0x93
    }
}
