namespace EldaRix.DeviceDescription.Source
{
    /// <summary>
    /// Width of a symbol read from a map or source file; Unknown until a file says.
    /// </summary>
    public enum SourceCodeSymbolType
    {
        Unknown,
        Byte,
        Word,
        Bit
    }
}
