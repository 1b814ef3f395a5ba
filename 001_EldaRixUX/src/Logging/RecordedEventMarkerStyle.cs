namespace EldaRix.UX.Logging
{
    /// <summary>
    /// Marker drawn at each recorded value of a trace.
    /// </summary>
    public enum RecordedEventMarkerStyle
    {
        None,
        Square,
        Circle,
        Plus,
        Cross,
    }
}
