namespace EldaRix.Logging.Onboard
{
    public enum WriteCSVResult
    {
        /// <summary>
        /// Success is the zero value. Error covers failures not listed here.
        /// </summary>
        Success, 
        SuspendResume,
        Full,
        Empty,
        /// <summary>
        /// All other failures?
        /// </summary>
        Error
    }
}
