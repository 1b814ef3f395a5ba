namespace EldaRix.Logging.Onboard
{
    public enum DataLoggerStatus
    {
        /// <summary>
        /// Implicit ordinals; the numbers are unrelated to Type2DataLoggerStatus, so convert by
        /// name or case.
        /// </summary>
        None,
        Initializing,

        //Legacy status.
        Error,

        //To some degree all the data loggers support these states...
        Empty,
        Idle, //A default state for nothing going on at all.
        Erasing,

        StartingLogging,
        Logging,
        Suspended,
        StoppingLogging
    }
}
