namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Point of an element's bounds that the layouter places it by.
    /// </summary>
    public enum LayouterElementHandlePosition
    {
        None,
        Centre,
        TopLeftCorner,
        TopEdgeMidPoint,
        TopRightCorner,
        RightEdgeMidPoint,
        BottomRightCorner,
        BottomEdgeMidPoint,
        BottomLeftCorner,
        LeftEdgeMidPoint,
    }
}
