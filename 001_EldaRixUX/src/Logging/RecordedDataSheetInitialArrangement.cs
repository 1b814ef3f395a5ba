namespace EldaRix.UX.Logging
{
    /// <summary>
    /// How a new style sheet arranges the channels: all on one graph, or one group a channel.
    /// </summary>
    public enum RecordedDataSheetInitialArrangement
    {
        Overlaid,
        GroupPerChannel,
    }
}
