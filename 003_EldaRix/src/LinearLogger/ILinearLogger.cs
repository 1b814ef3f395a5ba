namespace EldaRix.LinearLogger
{
    /// <summary>
    /// The logger that owns channel and condition records.
    /// </summary>
    public interface ILinearLogger
    {
    }
}
