using System;
using System.Linq;

namespace EldaRix.IO
{
    /// <summary>
    /// The functional specification of the device
    /// </summary>
    [Flags]
    public enum DeviceFunction
    {
        /// <summary>
        /// No usable function detected
        /// </summary>
        None = 0,
        /// <summary>
        /// A master ECU
        /// </summary>
        ECU = 0x0001,
        /// <summary>
        /// A CAN to PC interface - note that some CAN enabled devices may also support the ECU function
        /// </summary>
        CANInterface = 0x0002,
        /// <summary>
        /// A data logger
        /// </summary>
        DataLogger = 0x0004,
        /// <summary>
        /// A mapping box
        /// </summary>
        MappingBox = 0x0008,
        /// <summary>
        /// A driver display
        /// </summary>
        DriverDisplay = 0x0010,
        /// <summary>
        /// A lambda-meter
        /// </summary>
        LambdaMeter = 0x0020,
        /// <summary>
        /// A device configured to be a sub unit and ignore master messages from other interface (i.e. 888 in twin mode)
        /// </summary>
        SubECU = 0x0040,
        /// <summary>
        /// A cpu board with no ECU functionality
        /// </summary>
        ChipProgrammer = 0x0080,
        /// <summary>
        /// A controller that accepts sensor signals and messages and passes them along unaltered
        /// </summary>
        GatewayModule = 0x0100
    }

    /// <summary>
    /// Signature for device functional event handlers.
    /// </summary>
    /// <param name="dev">The device that fired the event</param>
    public delegate void DeviceEventHandler(Device dev);

    /// <summary>
    /// Signature for new search status event handlers.
    /// </summary>
    /// <param name="dev">The device that fired the event</param>
    /// <param name="oldstatus">The previous status of the device before the one that fired this event</param>
    public delegate void NewSearchStatusHandler(Device dev, DeviceStatus oldstatus);

    /// <summary>
    /// Return codes from RENTEVAN Device functions
    /// </summary>
    /// <remarks>
    /// When these return codes are passed (between dll boundaries) that are marshalled 
    /// they should be marshalled using <see cref="MBEDRV.RENTEVANDevResult32"/> which is a 4-byte counterpart to this enumeration.
    /// </remarks>
    [Flags]
    public enum DeviceResult : ulong
    {
        /// <summary>
        /// The function was completed successfully
        /// </summary>
        Success = 0x00000000,
        /// <summary>
        /// The device port was invalid (not available or not owned by the device)
        /// </summary>
        NoPort = 0x80000001,
        /// <summary>
        /// No response was received (the response packet could not be found)
        /// </summary>
        NoResponse = 0x80000002,
        /// <summary>
        /// An attempted operation on the device port failed as it was already in use
        /// </summary>
        PortBusy = 0x80000004,
        /// <summary>
        /// The response had too few data bytes
        /// </summary>
        ShortResponse = 0x80000008,
        /// <summary>
        /// The response checksum was not valid
        /// </summary>
        InvalidResponse = 0x80000010,
        /// <summary>
        /// The response had too many data bytes
        /// </summary>
        LongResponse = 0x80000020,
        /// <summary>
        /// The response packet was exactly the same as the sent packet
        /// </summary>
        Echo = 0x80000040,
        /// <summary>
        /// The command is not supported or applicable
        /// </summary>
        NoSupport = 0x80000080,
        /// <summary>
        /// The command had invalid parameters
        /// </summary>
        ParametersInvalid = 0x80000100,
        /// <summary>
        /// The port was busy due to streaming, so the command did not attempt to run
        /// </summary>
        PortStreaming = 0x80000200,
        /// <summary>
        /// The device security is locked, and no access is allowed (set pin and setsecurity are still available)
        /// </summary>
        SecurityLocked = 0x80000400,
        /// <summary>
        /// The device is pincoded and needs a new pin number
        /// </summary>
        PINCoded = 0x80000800,
        /// <summary>
        /// The device (or the port queue) was busy so the request could not be processed
        /// </summary>
        Busy = 0x80001000,
        /// <summary>
        /// The command had successfully completed, but there was more data that could have been returned by the device (there was not enough space in the response buffer)
        /// </summary>
        Overflow = 0x80002000,
        /// <summary>
        /// The command timed out before a response was recieved (this is the same as no response)
        /// </summary>
        TimeOut = 0x80004000,
        /// <summary>
        /// There is no incoming data pending because the queue is empty
        /// </summary>
        NoDataPending = 0x80008000,
        /// <summary>
        /// A secondary error occured
        /// </summary>
        Secondary = 0x80010000,
        /// <summary>
        /// Tertiary error occured
        /// </summary>
        Tertiary = 0x80020000,
        /// <summary>
        /// Something which was expected to be a device had something that did use the protocol
        /// </summary>
        Ignored = 0x80040000,
        /// <summary>
        /// The driver does not support this function (provided for compatibility only)
        /// </summary>
        Stub = 0xC0000000,
        /// <summary>
        /// Some uncategorized error occured that was potentially a protocol issue
        /// </summary>
        Failed = 0x80000000
    };

    /// <summary>
    /// The current status of a device
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Undefined status - Unused - DO NOT USE
        /// </summary>
        None,
        /// <summary>
        /// A device search has discovered an activated device but has not determined its local connectivity status
        /// </summary>
        Searching,
        /// <summary>
        /// A device has attempted to communicate with a device using an invalid port
        /// </summary>
        NoPort,
        /// <summary>
        /// A device has communicated successfully on a valid port
        /// </summary>
        Acquired,
        /// <summary>
        /// A device has been acquired, and then has stopped responding for an unknown reason. It may resume in the future, and will be removed after some time
        /// </summary>
        Unknown,
        /// <summary>
        /// Indicates a multi-drop interface has detected a device with an unknown ID, interface is busy.
        /// </summary>
        PortBusy,
        /// <summary>
        /// A device attempted communication but it echoed the sent packet instead of responding correctly.
        /// </summary>
        Echo,
        /// <summary>
        /// A device has been Acquired, and has then stopped responding for a known reason (e.g. AceLink), and is considered to be trying to reaquire.
        /// </summary>
        Reacquiring,
        /// <summary>
        /// Some device have a bootloader that can be activated by holding a button pressed when power is turned on
        /// </summary>
        BootMode,
        /// <summary>
        /// The device has been shown to be no longer connected correctly
        /// </summary>
        Lost
    };

    /// <summary>
    /// A communication port used to read from and write to a device
    /// </summary>
    public interface IPort
    {
        /// <summary>
        /// Read and Write take a buffer, an offset and a count with the same meaning as a .NET
        /// stream. Read returns the number of bytes actually read, which can be fewer than count.
        /// </summary>
        int ReadTimeout { get; set; }
        /// <summary>
        /// Write sends count bytes starting at offset in buffer.
        /// </summary>
        void Write(byte[] buffer, int offset, int count);
        /// <summary>
        /// ReadTimeout is the port's own setting for how long a read waits.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);
        /// <summary>
        /// Callers are expected to check IsOpen before Read or Write.
        /// </summary>
        bool IsOpen { get; }
    }
}
