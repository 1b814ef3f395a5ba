namespace EldaRix.UX.Diagrams
{
    /// <summary>
    /// What a pin carries into or out of its node.
    /// </summary>
    public enum DiagramPinType
    {
        Input,
        Output,
        Table,
    }
}
