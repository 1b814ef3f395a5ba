namespace EldaRix.IO.CAN
{
    /// <summary>
    /// The result of a fast data load from an ECU over CAN
    /// </summary>
    public enum CANECUFastDataLoadProcessResult
    {
        /// <summary>
        /// Unknown is -1, which keeps it apart from Success at 0 and from every failure code.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Only Success is zero. Every other value means the load did not complete, including
        /// NotDone.
        /// </summary>
        Success = 0,
        NotDone,
        NoUSBInterface,
        USBNotCANInterface,
        NoECU,
        FailedToRaiseECUSpeed,
        FailedToSetInterfaceSpeed,
        FailedToStartCapture,
        FailedToStartDownload,
        /// <summary>
        /// UserAbort sits among the failures, so a cancelled load is reported through the same
        /// handler as an error.
        /// </summary>
        UserAbort,
        ReadDataFail,
        ReadTimeOut,
        FailedToOpenOutputFile,
        FailedToStopCapture,
        FailedToDefaultECUSpeed,
        FailedToDefaultInterfaceSpeed,
        FailedToCreateTimer
    };

    /// <summary>
    /// Signature for fast data load completion handlers.
    /// </summary>
    /// <param name="result">The result of the fast data load</param>
    public delegate void CANECUFastDataLoadReturned(CANECUFastDataLoadProcessResult result);
}
