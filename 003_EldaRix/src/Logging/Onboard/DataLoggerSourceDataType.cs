/*
 * Source data types with None at 0; Data_8bit is 1 here but 0 in LinearLogger SourceType, so don't
 * cast between them.
 */
namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerSourceDataType
    {
        None = 0,
        Data_8bit = 1,
        Data_16bit = 2,
        Data_24bit_Top16Only = 3,
        Data_32bit_Top16Only = 4,
        Data_8bit_Field = 5,
        Data_16bit_Field = 6,
        Data_24bit = 7,
        Data_32bit = 8
    }
}
