/*
 * How two Intel HEX data block address ranges relate, with Invalid at 0 as the default.
 */
namespace EldaRix.TextFile.IntelHex
{
    public enum DataBlockAddressCompare
    {
        Invalid, 
        IsSame,
        Before,
        After,
        HasStartOverlap, 
        HasEndOverlap, 
        IsContigousWithStart,
        IsContigousWithEnd,
        Contains,
        IsContained
    }
}
