namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// Dash pattern of a drawn line.
    /// </summary>
    public enum LineStyle
    {
        Solid,
        Dash,
        Dot,
    }
}
