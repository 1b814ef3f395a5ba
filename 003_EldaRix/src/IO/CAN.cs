using System;

namespace EldaRix.IO
{
    /// <summary>
    /// The baud rate of a CAN bus
    /// </summary>
    public enum CANBaudRate
    {
        /// <summary>
        /// The default baud rate of the device
        /// </summary>
        Default = -1,
        /// <summary>
        /// 10 kbps
        /// </summary>
        At10kbps = 0,
        /// <summary>
        /// 20 kbps
        /// </summary>
        At20kbps,
        /// <summary>
        /// 50 kbps
        /// </summary>
        At50kbps,
        /// <summary>
        /// 100 kbps
        /// </summary>
        At100kbps,
        /// <summary>
        /// 125 kbps
        /// </summary>
        At125kbps,
        /// <summary>
        /// 250 kbps
        /// </summary>
        At250kbps,
        /// <summary>
        /// 500 kbps
        /// </summary>
        At500kbps,
        /// <summary>
        /// 750 kbps
        /// </summary>
        At750kbps,
        /// <summary>
        /// 1000 kbps
        /// </summary>
        At1000kbps
    };

    /// <summary>
    /// Flags describing a CAN message
    /// </summary>
    [Flags]
    public enum CANMessageType : byte
    {
        /// <summary>
        /// Extended (29-bit) identifier
        /// </summary>
        Extended = 0,
        /// <summary>
        /// Standard (11-bit) identifier
        /// </summary>
        Standard = 0x01,
        /// <summary>
        /// The message is transmitted
        /// </summary>
        Transmit = 0,
        /// <summary>
        /// The message is received
        /// </summary>
        Recieve = 0x04,
        /// <summary>
        /// The message is activated immediately
        /// </summary>
        ActivateNow = 0,
        /// <summary>
        /// The message is activated later
        /// </summary>
        ActivateLater = 0x10
    };
}
