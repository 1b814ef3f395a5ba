namespace EldaRix.UX.Logging.ViewModel
{
    /// <summary>
    /// How a new layout arranges the channels: one strip a channel, or all in one strip.
    /// </summary>
    public enum RecordedDataSetStyleInitialArrangement
    {
        Strip,
        Overlaid,
    }
}
