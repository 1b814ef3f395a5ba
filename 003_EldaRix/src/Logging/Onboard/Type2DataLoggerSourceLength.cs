/*
 * Data widths coded 0 to 3 for 8, 16, 24 and 32 bits.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type2DataLoggerSourceLength
    {
        Data_8bit   = 0,
        Data_16bit  = 1,
        Data_24bit  = 2,
        Data_32bit  = 3
    }
}
