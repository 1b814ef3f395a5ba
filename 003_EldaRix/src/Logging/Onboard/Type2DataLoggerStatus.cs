/*
 * Type 2 logger states with explicit codes 0 to 12; Logging and Suspended come last, at 11 and 12.
 */
namespace EldaRix.Logging.Onboard
{
    public enum Type2DataLoggerStatus
    {
        Initializing = 0,
        Error = 1,
        Idle = 2,

        StartingEraseAll = 3,
        ErasingAll = 4,

        PreparingToLog = 5,
        WritingHeader = 6,

        PreemptSectorErase = 7,
        EndingSector = 8,

        PreparingToStop = 9,
        EndingLogging = 10,

        Logging = 11,
        Suspended = 12
    }
}
