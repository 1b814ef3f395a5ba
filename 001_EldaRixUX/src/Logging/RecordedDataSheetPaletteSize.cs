namespace EldaRix.UX.Logging
{
    /// <summary>
    /// Number of palette colours a style sheet cycles through.
    /// </summary>
    public enum RecordedDataSheetPaletteSize
    {
        SixColour,
        EightColour,
        SixteenColour,
    }
}
