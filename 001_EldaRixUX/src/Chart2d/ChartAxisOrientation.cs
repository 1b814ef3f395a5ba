namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// The edge of the chart area an axis stands on.
    /// </summary>
    public enum ChartAxisOrientation
    {
        Left,
        Top,
        Right,
        Bottom,
    }
}
