using System;

namespace EldaRix.Data
{
    /// <summary>
    /// How a value is turned into text and read back from it. The radix flags make up
    /// RawNumberFormat and the text flags RawAsciiFormat; a format with neither is shown or read
    /// through the item's text map and scaling.
    /// </summary>
    [Flags]
    public enum DataStringFormat
    {
        Default = 0x00000,
        Binary = 0x00001,
        Octal = 0x00002,
        Decimal = 0x00004,
        Hexadecimal = 0x00008,
        Ascii = 0x00010,
        ReverseAscii = 0x00020,
        RawNumberFormat = Binary | Octal | Decimal | Hexadecimal,
        RawAsciiFormat = Ascii | ReverseAscii,
        RawFormat = RawNumberFormat | RawAsciiFormat,
        NoScaling = 0x00040,
        NoTextMap = 0x00080,
        IncludeUnits = 0x00100,
        IncludeUnitName = 0x00200,
        IncludeBase = 0x00400,
        DecimalPadding = 0x00800,
        NoBinaryPadding = 0x01000,
        MaxDecimalPlaces = 0x02000,
        MinDecimalPlaces = 0x04000,
        ScaledGroupDigits = 0x08000,
    }

    /// <summary>
    /// Result of scaling a raw value, or of turning a scaled value back into raw data.
    /// </summary>
    public enum ScaleDataResult
    {
        Success,
        BelowMinimum,
        BelowMaximum,
        FailedToConvert,
        Infinite,
    }

    /// <summary>
    /// How a data cell's value changed since the last snapshot.
    /// </summary>
    [Flags]
    public enum DataCellStatus
    {
        Initialized = 0x01,
        ValueIncreased = 0x02,
        ValueDecreased = 0x04,
    }
}
