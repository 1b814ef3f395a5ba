namespace EldaRix.UX.Chart2d
{
    /// <summary>
    /// Where an axis draws its tick lines: across its base line, towards its labels or towards the graph.
    /// </summary>
    public enum ChartAxisTickLinePosition
    {
        Centred,
        LabelSide,
        GraphSide,
    }
}
