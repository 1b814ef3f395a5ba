namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// The corner of the chart area where both axes start.
    /// </summary>
    public enum ChartAxisOrigin
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight,
    }
}
