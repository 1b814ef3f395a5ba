using EldaRix.IO.CAN;

namespace EldaRix.IO.USB
{
    /// <summary>
    /// The classes of RENTEVAN command transaction within an RENTEVAN USB device.
    /// </summary>
    public enum MBEUSBRequestClass:byte
    {
        /// <summary>
        /// The class values are explicit, from 0 to 14. Each class has its own set of functions in
        /// MBEUSBRequestFunction.
        /// </summary>
        BasicDeviceDescription = 0,
        ExtendedDeviceDescription = 1,
        BasicCAN = 2,
        BufferAccessAndControl = 3,
        MBECANSingleFrameTransactions = 4,
        MBECANProtocolBufferedCodeDownload = 5,
        MBECANProtocolBufferedDataTransfer = 6,
        DataLoggerControl = 7,
        USBProtocolDataTransfer = 8,
        USBProtocolCodeTransfer = 9,
        USBDeviceControl = 10,
        ProtocolControl = 11,
        SecurityControl = 12,
        TestFunctions = 13,
        CANMessageCapture = 14
    }

    /// <summary>
    /// The rentevan request functions for the classes.
    /// </summary>
    public enum MBEUSBRequestFunction : byte
    {
        /// <summary>
        /// Function numbers restart at zero for each request class, so the same number means
        /// different things in different classes. Always pair a function with its class when you
        /// interpret it.
        /// </summary>
        GetIdentifier = 0,
        GetBootBlockIdentifier,
        GetSerialNumber,
        GetSupportedClasses,
        GetSupportedFunctions,
        GetBillOfMaterialsNumber,
        GetCodeCRC32,
        GetDataCRC32,

        /// <summary>
        /// Because values repeat, converting a function number back to a name gives only the first
        /// matching member, for example GetIdentifier instead of GetDeviceType. A function is not
        /// identified by its value alone.
        /// </summary>
        GetDeviceType = 0,
        SetSerialNumber,
        SetBillOfMaterialsNumber,

        GetNumberCANPorts = 0,
        StopCAN,
        StartCAN,
        SetCANBaudRate,
        ClearAllCANMessages,
        SetCANMessage,
        ClearCANMessage,
        ActivateCANMessage,
        TransmitCANMessage,
        RecieveCANMessage,

        GetBufferSize = 0,
        SetBufferPointer,
        GetBufferPointer,
        ReadDataFromBuffer,
        WriteDataToBuffer,
        GetUnreadCircularBufferCount,
        ReadDataFromCircularBuffer,
        ClearCircularBuffer,
        GetReadBufferPointer,

        StartSingleFrameTransaction = 0,
        ReadSingleFrameTransaction,
        GetLastHighLevelError,

        StartBufferedCodeDownload = 0,
        GetCodeDownloadProgress,

        StartBufferedDataUpload = 0,
        StartBufferedDataDownload,
        GetDataTransferProgress,

        GetDataLoggerProperties = 0,
        GetLoggingSystemState,
        StartLogging,
        StopLogging,
        /// <summary>
        /// SetLocatorDescriptor is fixed at 3, which is also the value of StopLogging. From here on
        /// the numbering continues from 3, so GetLocatorDescriptor is 4.
        /// </summary>
        SetLocatorDescriptor = 3,
        GetLocatorDescriptor,

        // Virtual addressing
        USBWriteData = 0,
        /// <summary>
        /// In this virtual addressing group USBWriteData is 0, and the following members count up
        /// from it.
        /// </summary>
        USBReadData,
        USBTerminateDataWrite,  // Includes Verify
        USBGetMemoryStatus,     // Encoded checksums etc
        USBRead16BitRealtime,
        USBEraseData,

        // Handles multiple small chunks being downloaded sequentially with known addresses and lengths required before starting the process
        USBGetReadChunkSize,
        /// <summary>
        /// The chunk functions continue the same numbering, so USBGetReadChunkSize is 6.
        /// </summary>
        USBStartReadDataChunk,
        USBReadNextDataChunk,
        USBCancelReadDataChunk,

        // Erasing includes separate verification that the erase has finished
        USBEraseCode = 0,
        /// <summary>
        /// The code group restarts at zero with USBEraseCode.
        /// </summary>
        USBGetCodeEraseStatus,  // Includes Verify
        USBWriteCode,
        USBTerminateCodeWrite,  // Includes Verify

        // Send a direct 888 command
        USBSendLegacyCommand = 0,
        USBGetCommandStatus,
        USBSendVirtualMappingKnob,

        /// <summary>
        /// The protocol switch functions restart at zero.
        /// </summary>
        SwitchToRENTEVANProtocol = 0,
        SwitchToDefaultProtocol,

        LockDown = 0,
        GetGroupSecurityCode,
        SetGroupSecurityCode,
        UnlockGroupSecurity,
        UnlockProtectedDataAreas,
        LockProtectedDataAreas,

        StartTestOutput = 0,
        CompleteTestOutput,
        StartTestInput,
        CompleteMaxMinTestInput,

        /// <summary>
        /// CAN message capture numbering starts at 1, not at 0.
        /// </summary>
        StartCANMessageCapture = 1,
        StopCANMessageCapture,
    }

    /// <summary>
    /// RENTEVAN Manufacturer Product Codes - not the same as public VID PID since they are 32-bit
    /// </summary>
    public enum USBProduct : uint
    {
        /// <summary>
        /// These are 32-bit manufacturer product codes. The upper 16 bits and the lower 16 bits are
        /// stored together in one value.
        /// </summary>
        RENTEVAN985Family = 0xFEFE0001,
        Zanthic = 0x0BE70004,
    }

    /// <summary>
    /// The values are explicit and leave a gap before UnknownError at 255, which catches all
    /// others.
    /// </summary>
    public enum USBCANResult
    {
        Success = 0,
        /// <summary>
        /// The missing packets and timed out codes describe the previous read or write, not the
        /// current request.
        /// </summary>
        LastWriteMissingPackets = 1,
        LastWriteTimedOut = 2,
        LastReadMissingPackets = 3,
        LastReadTimedOut = 4,
        InvalidPacketType = 5,
        InvalidHighLevel = 6,
        BusBusy = 7,
        UnknownError = 255
    }
}
