using System;

namespace EldaRix.IO.Serial
{
    /// <summary>
    /// The type of BootStrap processing implemented
    /// </summary>
    public enum BootStrapType
    {
        /// <summary>
        /// A Common boot-strap which supports a Boot-Block option
        /// </summary>
        CS,
        /// <summary>
        /// A XC2000+ based boot-strap which bypasses any Boot-Block
        /// </summary>
        XC
    }

    /// <summary>
    /// Flags describing the status of device memory
    /// </summary>
    [Flags]
    public enum MemoryStatus
    {
        /// <summary>
        /// The status is not valid
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// The status is valid
        /// </summary>
        Valid = 0x8000,
        /// <summary>
        /// Fujitsu memory
        /// </summary>
        Fujitsu = 0x0001,
        /// <summary>
        /// Flash memory
        /// </summary>
        Flash = 0x0002,
        /// <summary>
        /// Code flash memory
        /// </summary>
        CodeFlash = 0x0004,
        /// <summary>
        /// Upper memory bank
        /// </summary>
        UpperBank = 0x0008,
        /// <summary>
        /// An erase is in progress
        /// </summary>
        EraseBusy = 0x0010,
        /// <summary>
        /// A write is in progress
        /// </summary>
        WriteBusy = 0x0020
    }

    /// <summary>
    /// A limitation for the speed of communication 
    /// </summary>
    public enum SerialSpeedLimitMode
    {
        /// <summary>
        /// No limit on speed - data is transmitted as soon as possible
        /// </summary>
        NoLimit,
        /// <summary>
        /// Speed is limited only if the control channel indicates it is required
        /// </summary>
        OnlyWithEngineSpeed,
        /// <summary>
        /// Speed is always limited
        /// </summary>
        Always
    }
}
