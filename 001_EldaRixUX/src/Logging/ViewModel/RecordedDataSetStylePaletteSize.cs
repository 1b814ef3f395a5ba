namespace EldaRix.UX.Logging.ViewModel
{
    /// <summary>
    /// Number of palette colours a layout cycles through.
    /// </summary>
    public enum RecordedDataSetStylePaletteSize
    {
        SixColour,
        EightColour,
        SixteenColour,
    }
}
