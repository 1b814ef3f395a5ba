namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Edge of a node that a pin sits on during layout.
    /// </summary>
    public enum LayouterNodeEdge
    {
        Left,
        Top,
        Right,
        Bottom,
    }
}
