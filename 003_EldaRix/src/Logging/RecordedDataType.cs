/*
 * Value types for recorded data, implicitly numbered, so Unknown is 0 and Bool is 10.
 */
namespace EldaRix.Logging
{
    public enum RecordedDataType
    {
        Unknown,
        Null,
        //Numerics
        Int8,
        Int16,
        Int32,
        Int64,
        Single,
        Double,
        Ascii,
        Unicode,
        //Other
        Bool      
    }
}
