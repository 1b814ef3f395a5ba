/*
 * Event kinds in recorded logs, implicitly numbered from None at 0, so inserting a member
 * renumbers every later one.
 */
namespace EldaRix.Logging
{
    public enum RecordedEventType
    {
        None,
        ChannelData,
        CustomEvent,
        EndOfFrame,

        CommsBreak,
        CommsBreakValid,
        CommsBreakError,

        /// <summary>
        /// The Suspended, Stopped, Resumed and Started groups each list the plain event first, then
        /// user and system causes.
        /// </summary>
        Suspended,
        SuspendDueToUserConditions,
        SuspendDueToSystemConditions,

        Stopped,
        StoppedByUser,
        StoppedBySystem,

        Resumed,
        ResumedDueToUserConditions,
        ResumedDueToSystemConditions,

        Started,
        StartedByUser,
        StartedBySystem,

        ChannelAdded,
        ChannelRemoved,

        LapBeaconPassed,
        SplitBeaconPassed,

        NewLoggingSession,
        NewLoggingSector,

        SystemReset,
        SystemResetFast,

        InternalReset,
        InternalResetFast,

        MemoryBusy,

        //Errors, implicitly stop logging
        SourceErrorNoData,
        SourceErrorTickCountFrameNoPadding,
        SourceErrorStandardResumeNotSupported,
        SourceErrorInvalidDateTime,
        SourceErrorUnhandledFrameType,
        SourceErrorDataFramesOutOfSync,
        SourceErrorInvalidMinimumTickInterval,
        SourceErrorFrameExpected,
        SourceErrorDataFrameNoPadding,
        SourceErrorFileNotOpened,
        SourceErrorInvalidHeader,
        SourceErrorFileSizeInvalid,

        /// <summary>
        /// These two come after the source errors, so inserting an error shifts both numbers.
        /// </summary>
        ConfigDataChange,
        MemoryFull
    }
}
