namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Edges of a node; a pin's allowed edges combine them.
    /// </summary>
    [System.Flags]
    public enum DiagramEdge
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
    }
}
