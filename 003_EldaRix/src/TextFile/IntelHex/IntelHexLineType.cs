namespace EldaRix.TextFile.IntelHex
{
    public enum IntelHexLineType
    {
        /// <summary>
        /// Values are the record type codes as numbers. Unknown is 0xFF, used as a sentinel outside
        /// the defined codes.
        /// </summary>
        Data = 0,
        Terminator = 1,
        Segment4Bit = 2,
        Segment16Bit = 4, //Skip 3 for some really, really old format.
        StartRecord = 5,
        Unknown = 0xFF
    }
}
