using System;
using System.Linq;
using EldaRix.IO.Serial;

namespace EldaRix.IO
{
    /// <summary>
    /// Describes the reasons for failure or success of system some system level operations.
    /// </summary>
    [Flags]
    public enum SystemResult
    {
        /// <summary>
        /// Successfully completed the operation.
        /// </summary>
        Success             = 0,
        /// <summary>
        /// No command was issued as another system command was already in progress.
        /// </summary>
        SystemBusy          = 0x00000001,
        /// <summary>
        /// No command was issued as a specific device on the port was in progress (relevant for tunnelled operations).
        /// </summary>
        DeviceBusy          = 0x00000002,
        /// <summary>
        /// The requested port to read from does not exist.
        /// </summary>
        NoPort              = 0x00000004,
        /// <summary>
        /// No response was recieved from the device when it should have been.
        /// </summary>
        NoResponse          = 0x00000008,
        /// <summary>
        /// The command sent does not exist or is not supported.
        /// </summary>
        NoSupport           = 0x00000010,
        /// <summary>
        /// The parameters were not in a correct format or were out of range.
        /// </summary>
        InvalidParameters   = 0x00000020,
        /// <summary>
        /// The command timed out while awaiting a response from sent data.
        /// </summary>
        TimeOut             = 0x00000040,
        /// <summary>
        /// The requested device is in a security lock down state.
        /// </summary>
        SecurityLocked      = 0x00000080,
        /// <summary>
        /// The requested device is password protected in a cookie cutter lock down state.
        /// </summary>
        PINCoded            = 0x00000100,
        /// <summary>
        /// The command cannot be sent due to a bad response being recieved.
        /// </summary>
        BadResponse         = 0x00000200,
        /// <summary>
        /// The transaction being requested is in progress or not valid.
        /// </summary>
        InvalidTransaction  = 0x00000400,
        /// <summary>
        /// Thread couldnt start.
        /// </summary>
        ThreadCouldntStart  = 0x00000800,
        /// <summary>
        /// Thread couldnt stop.
        /// </summary>
        ThreadCouldntStop   = 0x00001000,
        /// <summary>
        /// No device associated with this port.
        /// </summary>
        NoDevice            = 0x00002000,
        /// <summary>
        /// Port is in the process of streaming.
        /// </summary>
        PortStreaming       = 0x00004000,
        /// <summary>
        /// Data failed to be written to the ECU for some reason.
        /// </summary>
        WriteFail           = 0x00008000,
        /// <summary>
        /// The checksum of the ECU doesnt match the memory block checksums.
        /// </summary>
        CheckSumFail        = 0x00010000,
        /// <summary>
        /// There was an access failure to memory values on the ECU.
        /// </summary>
        MemoryAccessFail    = 0x00020000,
        /// <summary>
        /// Not all values have been set from file.
        /// </summary>
        DefaultedData       = 0x00040000,
        /// <summary>
        /// The ECU isnt applying the programming voltage.
        /// </summary>
        NoProgramVoltage    = 0x00080000,
        /// <summary>
        /// Missing data from the ECU
        /// </summary>
        MissingData         = 0x00100000,
        /// <summary>
        /// The system ignored this interaction
        /// </summary>
        Ignored             = 0x00200000,
        /// <summary>
        /// Something went wrong at the protocol addressing or envelope layer
        /// </summary>
        Layer1Error         = 0x00400000,
        /// <summary>
        /// Something went wrong at the protocol and security layer
        /// </summary>
        Layer2Error         = 0x00800000,
        /// <summary>
        /// Address wrapped around for non-checked
        /// </summary>
        Overflow            = 0x01000000,
        /// <summary>
        /// The command was cancelled by the user when things aint going their way
        /// </summary>
        Cancelled           = 0x02000000
    };

    /// <summary>
    /// Indicates what sort of transactions may be permitted at a particular time.
    /// </summary>
    public enum SystemStatus
    {
        /// <summary>
        /// We dont know the status - we probably havent been through an acquisition phase
        /// </summary>
        None,
        /// <summary>
        /// No transaction in progress, we can do whatever we like
        /// </summary>
        Ready,
        /// <summary>
        /// There is a realtime transaction running
        /// </summary>
        Realtime,
        /// <summary>
        /// The system is Busy - Sorry - NO interactions at all
        /// </summary>
        Busy
    };

    /// <summary>
    /// Indicates how a transaction is run.
    /// </summary>
    public enum TransactionRunMode
    {
        /// <summary>
        /// Run on the calling thread
        /// </summary>
        ThisThread,
        /// <summary>
        /// Run on a new thread and wait for it to complete
        /// </summary>
        NewThreadWaitToComplete,
        /// <summary>
        /// Run on a new thread and process events while waiting
        /// </summary>
        NewThreadWaitAndDoEvents,
        /// <summary>
        /// Run on a new thread and return immediately
        /// </summary>
        NewThreadAndReturn,
        /// <summary>
        /// Create a new thread but do not start it
        /// </summary>
        NewThreadButDontStart
    };

    /// <summary>
    /// The stage a transaction has reached.
    /// </summary>
    public enum TransactionStage
    {
        /// <summary>
        /// The stages are listed in the usual order of a transfer. Progress handlers receive them
        /// together with running total and current amounts.
        /// </summary>
        NotStarted,
        Started,
        /// <summary>
        /// A transaction does not pass through every stage. Data stages and code stages apply to
        /// different transaction types.
        /// </summary>
        CheckingMemoryStatus,
        Unlocking,
        ChangingBaudRate,
        TransferringData,
        TerminatingData,
        ProgrammingData,
        /// <summary>
        /// RetryingData can come after TransferringData or ProgrammingData when a block has to be
        /// sent again.
        /// </summary>
        RetryingData,
        ErasingData,
        ErasingCode,
        TransferringCode,
        WaitingForConfirm,
        /// <summary>
        /// EndedWithSuccess and EndedWithError are the two final stages. Nothing follows either
        /// one.
        /// </summary>
        EndedWithSuccess,
        /// <summary>
        /// A handler that waits for completion should watch for both final stages, not only for
        /// success.
        /// </summary>
        EndedWithError
    };

    /// <summary>
    /// The type of a system transaction.
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// None is the zero value, meaning no transaction. The values that follow identify the
        /// transaction in progress and completion callbacks.
        /// </summary>
        None,
        LoadData,
        SendData,
        /// <summary>
        /// Realtime is both a transaction type and a SystemStatus value, and the two enumerations
        /// are kept separate.
        /// </summary>
        Realtime,
        EraseCode,
        SendCode,
        SendCommand,
        EraseData,
        /// <summary>
        /// The high speed load is a separate type from LoadData, so handlers can tell the two
        /// transfer paths apart.
        /// </summary>
        LoadDataHighSpeed,
        /// <summary>
        /// A disk logger file load is reported through the same progress and completion handlers as
        /// an ECU transfer.
        /// </summary>
        LoadDiskLoggerFile
    };

    /// <summary>
    /// Signature for system progress event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    /// <param name="type">The transaction type of the progress indication</param>
    /// <param name="stage">The current stage of the transaction</param>
    /// <param name="total">The total amount of data to be proccessed</param>
    /// <param name="current">The amount of data processed so far</param>
    public delegate void NewSystemProgressHandler(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current);

    /// <summary>
    /// Signature for realtime data event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    /// <param name="timestamp">The time at which the realtime data was collected</param>
    public delegate void NewRealtimeDataHandler(ECUSystem ecu, DateTime timestamp);

    /// <summary>
    /// Signature for realtime loop event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    public delegate void NewRealtimeLoopHandler(ECUSystem ecu);

    /// <summary>
    /// Signature for realtime lost event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    public delegate void RealtimeLostHandler(ECUSystem ecu);

     /// <summary>
    /// Signature for transaction complete event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    /// <param name="type">The transaction type that just completed</param>
    public delegate void SystemTransactionCompleteHandler(ECUSystem ecu, TransactionType type);

    /// <summary>
    /// Signature for system event handlers.
    /// </summary>
    /// <param name="ecu">The ecu system that fired the event</param>
    public delegate void SystemEventHandler(ECUSystem ecu);
}
