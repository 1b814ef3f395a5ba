namespace EldaRix.UX.Logging
{
    /// <summary>
    /// Whether a channel is drawn on its group's graph; the default draws it.
    /// </summary>
    public enum RecordedChannelDisplayMode
    {
        Graphed,
        NotGraphed,
    }
}
