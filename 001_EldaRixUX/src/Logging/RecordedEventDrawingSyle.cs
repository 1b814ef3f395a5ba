namespace EldaRix.UX.Logging
{
    /// <summary>
    /// Line drawn between the recorded values of a channel.
    /// </summary>
    public enum RecordedEventDrawingSyle
    {
        SolidLine,
        DashedLine,
        DottedLine,
    }
}
