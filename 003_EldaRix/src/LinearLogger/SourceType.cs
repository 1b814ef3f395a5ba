/*
 * Source widths numbered 0 to 7; Invalid sits at 255, outside that run.
 */
namespace EldaRix.LinearLogger
{
    public enum SourceType
    {
        Byte = 0,
        ByteField = 1,
        Word = 2,
        WordField = 3,
        Word24Top16 = 4,
        Word24 = 5,        
        Word32Top16 = 6, 
        Word32 = 7,
        Invalid = 255
    }
}
