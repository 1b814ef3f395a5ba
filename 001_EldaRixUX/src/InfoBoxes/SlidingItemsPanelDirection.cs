namespace EldaRix.UX.InfoBoxes
{
    /// <summary>
    /// Direction the items of a sliding panel move in.
    /// </summary>
    public enum SlidingItemsPanelDirection
    {
        Left,
        Right,
        Up,
        Down,
    }
}
