namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// Kind of relationship a link between two pins stands for.
    /// </summary>
    public enum DiagramLinkType
    {
        Association,
        Dependency,
        Aggregation,
        Composition,
    }
}
