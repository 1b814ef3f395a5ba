using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using EldaRix.IO.USB;
using Core = EldaRix.IO;

namespace EldaRix.IO.CAN
{
    /// <summary>
    /// RENTEVAN standard CAN device
    /// </summary>
    public class MBECANDevice : CANDevice
    {
        #region Fields

        /// <summary>
        /// USB interface carrying the CAN traffic
        /// </summary>
        protected USB.USBDevice Interface;
        /// <summary>
        /// USBCAN port
        /// </summary>
        protected byte InterfacePort;
        /// <summary>
        /// USBCAN transmit message
        /// </summary>
        protected byte InterfaceTxMessage;
        /// <summary>
        /// USBCAN receive message
        /// </summary>
        protected byte InterfaceRxMessage;
        /// <summary>
        /// Milliseconds between writes to Tx Message
        /// </summary>
        protected byte WriteGapTime;
        /// <summary>
        /// Milliseconds receive time out
        /// </summary>
        protected UInt16 ReadTimeOut;
        /// <summary>
        /// Last error code reported by the device
        /// </summary>
        public byte LastCANError;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public MBECANDevice(Core.Device parent) : base(parent)
        {
            // Reset is virtual, so a derived override runs here before the derived constructor
            // body.
            Reset();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Report the last USBCAN results (if available)
        /// </summary>
        public USB.USBCANResult LastUSBCANResult
        {
            get
            {
                if (Interface == null)
                {
                    return USB.USBCANResult.Success;
                }
                else
                {
                    return Interface.LastUSBCANResult;
                }
            }
        }
        /// <summary>
        /// CAN bit rate
        /// </summary>
        public override Core.CANBaudRate CANSpeed
        {
            get { return m_canspeed; }
            set
            {
                // Default is never stored and repeated values are skipped. The stored speed only
                // changes when the adapter accepts the new rate, so with no Interface the setter
                // does nothing.
                if (value != CANBaudRate.Default && value != m_canspeed)
                {
                    if (Interface != null)
                    {
                        if (Interface.SetCANBaud(0, value) == DeviceResult.Success)
                        {
                            m_canspeed = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Bits per second for the CAN bus
        /// </summary>
        public int CANBitsPerSecond
        {
            get
            {
                switch (CANSpeed)
                {
                    case Core.CANBaudRate.At50kbps:
                        return 50000;
                    case Core.CANBaudRate.At1000kbps:
                        return 1000000;
                    case Core.CANBaudRate.At100kbps:
                        return 100000;
                    case Core.CANBaudRate.At10kbps:
                        return 10000;
                    case Core.CANBaudRate.At125kbps:
                        return 125000;
                    case Core.CANBaudRate.At20kbps:
                        return 20000;
                    case Core.CANBaudRate.At250kbps:
                        return 250000;
                    case Core.CANBaudRate.At500kbps:
                        return 500000;
                    case Core.CANBaudRate.At750kbps:
                        return 750000;
                    // Default and any unlisted rate are treated as 500 kbps. This also covers the
                    // speed used by the timing estimates.
                    default:
                        return 500000;
                }
            }
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Estimate the wait for a buffered download
        /// </summary>
        /// <param name="nbytes">Number of bytes in the buffer</param>
        /// <param name="maxframe">Maximum bytes per transfer</param>
        /// <param name="margin">Extra margin in ms</param>
        /// <returns>Wait in ms</returns>
        protected int getwaitfordownloadbuffer(UInt16 nbytes, int maxframe, int margin)
        {
            int transfers = nbytes / maxframe + 1;
            int frames = (maxframe - 1) / 7 + 1;
            // 128000000 / bits-per-second is the time of one 128-bit CAN frame in microseconds,
            // e.g. 256 at 500 kbps. Each transfer carries at most 7 payload bytes per frame, and a
            // 1000 microsecond gap is allowed between frames. The total is converted to
            // milliseconds and the margin is added. Example: 1024 bytes with maxframe 57 at 500
            // kbps gives 18 transfers of 9 frames, (256*9 + 8000) * 18 / 1000 = 185, plus 30 = 215
            // ms.
            int frametime = 128000000 / CANBitsPerSecond;
            int transfertime = frametime * frames + 1000 * (frames - 1);
            int total = transfers * transfertime;
            return total / 1000 + margin;
        }
        /// <summary>
        /// Estimate the wait for a buffered upload
        /// </summary>
        /// <param name="nbytes">Number of bytes in the buffer</param>
        /// <param name="maxframe">Maximum bytes per transfer</param>
        /// <param name="margin">Extra margin in ms</param>
        /// <returns>Wait in ms</returns>
        protected int getwaitforuploadbuffer(UInt16 nbytes, int maxframe, int margin)
        {
            int transfers = nbytes / maxframe + 1;
            // Unlike the download estimate, frames is maxframe / 7 + 1, which counts one more
            // frame when maxframe is a multiple of 7. Example: 1024 bytes with maxframe 63 at 500
            // kbps gives 17 transfers of 10 frames, (2560 + 9000) * 17 / 1000 = 196, plus 30 = 226
            // ms.
            int frames = maxframe / 7 + 1;
            int frametime = 128000000 / CANBitsPerSecond;
            int transfertime = frametime * frames + 1000 * (frames - 1);
            int total = transfers * transfertime;
            return total / 1000 + margin;
        }

        /// <summary>
        /// Set (if not set) the USB Interface
        /// </summary>
        /// <param name="dev">USB interface</param>
        /// <param name="port">USBCAN port</param>
        /// <param name="ntx">USBCAN transmit message</param>
        /// <param name="nrx">USBCAN receive message</param>
        /// <param name="txid">CAN Transmit Id</param>
        /// <param name="rxid">CAN Receive id</param>
        public void SetUSBInterface(USB.USBDevice dev, byte port, byte ntx, byte nrx, uint txid, uint rxid)
        {
            Interface = dev;
            InterfacePort = port;
            InterfaceTxMessage = ntx;
            InterfaceRxMessage = nrx;
            InterfaceTxId = txid;
            InterfaceRxId = rxid;
        }

        /// <summary>
        /// Set the interface USB device
        /// </summary>
        /// <param name="dev">USB device</param>
        /// <param name="port">USBCAN port</param>
        /// <param name="ntx">USBCAN transmit message</param>
        /// <param name="nrx">USBCAN receive message</param>
        /// <param name="channel">RENTEVAN CAN Channel 108 or 109</param>
        public void SetUSBInterface(USB.USBDevice dev, byte port, byte ntx, byte nrx, byte channel)
        {
            Interface = dev;
            InterfacePort = port;
            InterfaceTxMessage = ntx;
            InterfaceRxMessage = nrx;
            // The transmit and receive ids are derived from the channel number.
            RENTEVANChannelToCANIds(channel, out InterfaceTxId, out InterfaceRxId);
        }

        /// <summary>
        /// Convert USBCANResult to DeviceResult
        /// </summary>
        /// <param name="can">low level CAN result</param>
        /// <returns>Device result</returns>
        public DeviceResult DeviceResultFromUSBCANResult(USB.USBCANResult can)
        {
            DeviceResult res;

            switch (can)
            {
                case USB.USBCANResult.BusBusy:
                    // Secondary marks a failure on the adapter/bus side, as opposed to Tertiary
                    // for a reply the ECU itself rejected.
                    res = Core.DeviceResult.Busy | Core.DeviceResult.Secondary;
                    break;
                case USB.USBCANResult.InvalidPacketType:
                    res = Core.DeviceResult.InvalidResponse | Core.DeviceResult.Secondary;
                    break;
                case USB.USBCANResult.LastReadMissingPackets:
                    res = Core.DeviceResult.ShortResponse | Core.DeviceResult.Secondary;
                    break;
                case USB.USBCANResult.LastReadTimedOut:
                    res = Core.DeviceResult.TimeOut | Core.DeviceResult.Secondary;
                    break;
                case USB.USBCANResult.Success:
                    res = Core.DeviceResult.Success;
                    break;
                case USB.USBCANResult.InvalidHighLevel:
                    // InvalidHighLevel means the ECU rejected the command. Its own error code is
                    // fetched into LastCANError, and LastCANError keeps its old value if that
                    // fetch fails.
                    res = Core.DeviceResult.Tertiary;
                    byte lcanerr;
                    if (Interface != null)
                    {
                        if (Interface.GetLastHighLevelErrorCode(out lcanerr) == Core.DeviceResult.Success)
                        {
                            LastCANError = lcanerr;
                        }
                    }
                    break;
                default:
                    res = Core.DeviceResult.Secondary;
                    break;
            }

            return res;
        }
        /// <summary>
        /// Single USB CAN command followed by single response
        /// </summary>
        /// <param name="nbytesout">Number of bytes to send</param>
        /// <param name="nbytesin">Number of bytes to receive</param>
        /// <param name="outdata">Data to send (sufficiently large buffer)</param>
        /// <param name="indata">Buffer to receive data (sufficiently large buffer)</param>
        /// <param name="wait">Time to wait before reading response</param>
        /// <returns>Device result</returns>
        protected DeviceResult Transaction(byte nbytesout, byte nbytesin, byte[] outdata, byte[] indata, int wait)
        {
            if (outdata == null || nbytesout == 0 || indata == null || nbytesin == 0)
            {
                return DeviceResult.ParametersInvalid;
            }
            if (outdata.Length < nbytesout || indata.Length < nbytesin)
            {
                return DeviceResult.ParametersInvalid;
            }

            // The adapter lock covers only the send and the read. It is released on both the
            // early-failure path and the normal path, so the adapter is never left locked when
            // this method returns.
            Interface.Lock();

            DeviceResult res;
            USB.USBCANResult cres;
            byte nrx;

            res = Interface.StartSingleFrameTransaction(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, nbytesout, WriteGapTime, nbytesin, ReadTimeOut, outdata);
            if (res != DeviceResult.Success)
            {
                Interface.Release();
                return res;
            }

            System.Threading.Thread.Sleep(wait);

            res = Interface.ReadSingleFrameTransaction(nbytesin, out cres, out nrx, indata);

            // The lock is released before the result checks because they no longer touch the
            // adapter.
            Interface.Release();

            if (res != DeviceResult.Success)
            {
                return res;
            }
            // A short frame is reported before the adapter status. A short read therefore yields
            // ShortResponse even when the adapter also flagged an error.
            if (nrx < nbytesin)
            {
                return DeviceResult.ShortResponse;
            }
            if (cres != USB.USBCANResult.Success)
            {
                return DeviceResultFromUSBCANResult(cres);
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// All commands except bootstrap/loader should send an Ack byte first to say desired
        /// command has been received and the timout value (in ms) in bytes 1&amp;2. This could be a long time (4 mins)
        /// Then after processing the designated command (&lt;30ms) then the response frame back.
        /// If conditions are not met for the command the ECU may send an error response immediately.
        /// Long transactions could be for
        ///     erase code
        ///     send data
        /// </summary>
        /// <param name="nbytesout">Number of out bytes</param>
        /// <param name="nbytesin">Number of in bytes</param>
        /// <param name="outdata">Out data buffer</param>
        /// <param name="indata">In data buffer</param>
        /// <param name="wait">Wait time for acknowledge</param>
        /// <param name="functionecho">How many function code bytes to echo</param>
        /// <param name="type">Long transaction type</param>
        /// <param name="stage">Long transaction subtype</param>
        /// <param name="timeoutinms">Timeout is in ms or s</param>
        /// <returns>Device result</returns>
        protected DeviceResult LongTransaction(byte nbytesout, byte nbytesin, byte[] outdata, byte[] indata, int wait, CanResponseFunctionEcho functionecho, TransactionType type, TransactionStage stage, bool timeoutinms)
        {
            DeviceResult res;
            UInt16 timeout;

            res = StartLongTransaction(nbytesout, outdata, wait, out timeout, functionecho);

            if (res != DeviceResult.Success)
            {
                return res;
            }

            UInt32 t = timeout;
            // The ECU timeout is in seconds unless timeoutinms is set. It is widened to 32 bits
            // before scaling, so 65535 s becomes 65535000 ms without overflow.
            if (!timeoutinms)
            {
                t *= 1000;
            }
            res = EndLongTransaction(t, nbytesin, indata, functionecho, type, stage);

            return res;
        }
        /// <summary>
        /// All bootstrap/loader commands should start with single frame command which is
        /// sent (5p 3Byte)and followed by an ack byte after (10p 5byte) after processing the command.
        /// The ack could delayed for 1000+ ms
        /// </summary>
        /// <param name="nbytesout">Number of out bytes</param>
        /// <param name="outdata">Out data buffer</param>
        /// <param name="wait">Wait time for acknowledge</param>
        /// <param name="timeout">Timeout for long transaction</param>
        /// <param name="functionecho">How many function code bytes to echo</param>
        /// <returns>Device result</returns>
        protected DeviceResult StartLongTransaction(byte nbytesout, byte[] outdata, int wait, out UInt16 timeout, CanResponseFunctionEcho functionecho)
        {
            DeviceResult res;
            byte[] id = new byte[8];
            USB.USBCANResult cres;
            byte nrx;

            timeout = 0;

            if (outdata == null || nbytesout == 0)
            {
                return DeviceResult.ParametersInvalid;
            }
            if (outdata.Length < nbytesout)
            {
                return DeviceResult.ParametersInvalid;
            }

            // The adapter is primed for a 5-byte reply, the largest acknowledge any echo mode can
            // produce.
            res = Interface.StartSingleFrameTransaction(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, nbytesout, WriteGapTime, 5, ReadTimeOut, outdata);

            if (res != DeviceResult.Success)
            {
                return res;
            }

            System.Threading.Thread.Sleep(wait);

            // The acknowledge length is 3 bytes plus one per echoed function byte. This is at most
            // 5, so the 8-byte buffer always suffices.
            res = Interface.ReadSingleFrameTransaction((byte)(((int)functionecho) + 3), out cres, out nrx, id);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (nrx < (int)functionecho + 3)
            {
                return DeviceResult.ShortResponse;
            }
            if (cres != USB.USBCANResult.Success)
            {
                return DeviceResultFromUSBCANResult(cres);
            }
            // The acknowledge must echo the command byte with the top two bits set, e.g. 4 becomes
            // 0xC4. Any other first byte is treated as an ECU error code, stored in LastCANError
            // and reported as Tertiary.
            if (id[0] != (byte)(0xc0 | outdata[0]))
            {
                LastCANError = id[0];
                return DeviceResult.Tertiary;
            }

            // The timeout is big-endian and sits after the echoed function bytes. With a Word echo
            // it is bytes 3 and 4, with no echo bytes 1 and 2.
            timeout = (UInt16)((id[1 + (int)functionecho] << 8) + (id[2 + (int)functionecho]));

            return DeviceResult.Success;
        }
        /// <summary>
        /// All bootstrap/loader commands should start with single frame command which is
        /// sent (5p 3Byte)and followed by an ack byte after (10p 5byte) after processing the command.
        /// The ack could delayed for 1000+ ms
        /// </summary>
        /// <param name="timeout">Maximum time to wait</param>
        /// <param name="nbytesin">Number of in bytes</param>
        /// <param name="indata">In data buffer</param>
        /// <param name="functionecho">How many function code bytes to echo</param>
        /// <param name="type">Transaction type</param>
        /// <param name="stage">Transaction stage</param>
        /// <returns>Device result</returns>
        protected DeviceResult EndLongTransaction(UInt32 timeout, byte nbytesin, byte[] indata, CanResponseFunctionEcho functionecho, TransactionType type, TransactionStage stage)
        {
            if (indata == null)
            {
                return DeviceResult.ParametersInvalid;
            }
            if (indata.Length < nbytesin)
            {
                return DeviceResult.ParametersInvalid;
            }

            if (timeout == 0)
            {
                // A zero timeout from the ECU means no limit was reported, so 1200000 ms (20
                // minutes) is allowed instead.
                timeout = 1200000;
            }

            OnProgress(type, stage, timeout, 0);

            System.DateTime dt0 = System.DateTime.Now;
            System.TimeSpan elapsed = System.TimeSpan.Zero;
            DeviceResult res;
            byte[] id = new byte[8];

            // The loop polls the adapter without sleeping. Progress is reported after every failed
            // poll, so the elapsed value handed to OnProgress rises until it reaches the timeout.
            while (elapsed.TotalMilliseconds < timeout)
            {
                res = Interface.RecieveCANMessage(InterfacePort, InterfaceRxMessage, id);
                if (res == DeviceResult.Success)
                {
                    // indata.Length bytes are copied from an 8-byte frame, so indata must not be
                    // longer than 8 or the copy throws. All callers in this class pass 2, 4 or 8.
                    for (int i = 0; i < indata.Length; i++)
                    {
                        indata[i] = id[i];
                    }
                    // A completed transfer reports progress as timeout/timeout, so listeners see
                    // 100% even when the reply arrives early.
                    OnProgress(type, stage, timeout, timeout);
                    return DeviceResult.Success;
                }
                elapsed = System.DateTime.Now - dt0;
                OnProgress(type, stage, timeout, elapsed.TotalMilliseconds);
            }
            return DeviceResult.TimeOut;
        }
        /// <summary>
        /// Single USB CAN command followed by single response
        /// Special case of transaction for functions that take > 30 ms to complete (not waiting for long transaction type)
        /// like a flash data password command). Upon return the function will still be waiting
        /// to recieve after processing (80+ms now)
        /// </summary>
        /// <param name="nbytesout">Number of bytes to send</param>
        /// <param name="nbytesin">Number of bytes to receive</param>
        /// <param name="outdata">Data to send (sufficiently large buffer)</param>
        /// <param name="indata">Buffer to receive data (sufficiently large buffer)</param>
        /// <param name="wait">Time to wait before reading response</param>
        /// <param name="timeout">Maximum time to wait</param>
        /// <returns>Device Result</returns>
        protected DeviceResult BusyTransaction(byte nbytesout, byte nbytesin, byte[] outdata, byte[] indata, int wait, UInt32 timeout)
        {
            if (outdata == null || nbytesout == 0 || indata == null || nbytesin == 0)
            {
                return DeviceResult.ParametersInvalid;
            }
            if (outdata.Length < nbytesout || indata.Length < nbytesin)
            {
                return DeviceResult.ParametersInvalid;
            }

            DeviceResult res;
            USB.USBCANResult cres;
            byte nrx;
            res = Interface.StartSingleFrameTransaction(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, nbytesout, WriteGapTime, nbytesin, ReadTimeOut, outdata);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            System.Threading.Thread.Sleep(wait);

            res = Interface.ReadSingleFrameTransaction(nbytesin, out cres, out nrx, indata);

            if (res != DeviceResult.Success)
            {
                DateTime dt0 = System.DateTime.Now;
                TimeSpan elapsed = System.TimeSpan.Zero;
                // Only a Busy result is retried, once every wait ms until timeout elapses. Any
                // other read failure is returned at once without retrying.
                while (res == DeviceResult.Busy && elapsed.TotalMilliseconds < timeout)
                {
                    System.Threading.Thread.Sleep(wait);
                    res = Interface.ReadSingleFrameTransaction(nbytesin, out cres, out nrx, indata);
                    elapsed = System.DateTime.Now - dt0;
                }
                if (res != DeviceResult.Success)
                {
                    return res;
                }
            }
            if (nrx < nbytesin)
            {
                return DeviceResult.ShortResponse;
            }
            if (cres != USB.USBCANResult.Success)
            {
                return DeviceResultFromUSBCANResult(cres);
            }

            return DeviceResult.Success;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reset the device (do not contact to hardware - try to reset soft data)
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Close runs while Interface is still set, so the adapter is closed and the close is
            // logged before the reference is dropped.
            Close();
            Interface = null;
            InterfacePort = 0;
            InterfaceTxMessage = InterfaceRxMessage = 0;
            // These are the per-frame write gap and read timeout passed to every adapter
            // transaction.
            WriteGapTime = 3;   // milliseconds between writes to Tx Message
            ReadTimeOut = 255;  // milliseconds recieve time out
        }
        /// <summary>
        /// Get a friendly name for the port (could be the same as the port name or some combination of values)
        /// </summary>
        /// <param name="shorten">Make it short?</param>
        /// <returns>port name</returns>
        public override string GetFriendlyPortName(bool shorten)
        {
            StringBuilder name = new StringBuilder();

            if (Interface != null && shorten == false)
            {
                name.Append(Interface.GetFriendlyPortName(false));
                name.Append(".");
            }

            byte channel;

            // When the ids map to a numbered channel, the short name is CANn. Otherwise both ids
            // are shown as 8-digit hex.
            if (CANIdsToRENTEVANChannel(InterfaceTxId, InterfaceRxId, out channel))
            {
                name.Append(String.Format("CAN{0:X1}", channel));
            }
            else
            {
                name.Append(String.Format("CAN-Tx({0:X08})Rx({1:X08})", InterfaceTxId, InterfaceRxId));
            }


            if (shorten == false)
            {
                // Only 500k, 1M and 250k have labels; other rates show "(?)".
                switch (CANSpeed)
                {
                    case Core.CANBaudRate.Default:
                    case Core.CANBaudRate.At500kbps:
                        name.Append(" (500k)");
                        break;
                    case Core.CANBaudRate.At1000kbps:
                        name.Append(" (1M)");
                        break;
                    case Core.CANBaudRate.At250kbps:
                        name.Append(" (250k)");
                        break;
                    default:
                        name.Append(" (?)");
                        break;
                }
            }

            return name.ToString();
        }
        /// <summary>
        /// Open the connection to the device
        /// </summary>
        /// <returns>true if port opened, false if not</returns>
        public override bool Open()
        {
            if (Interface == null)
            {
                return false;
            }

            // An already open adapter is reused, since several CAN devices can share one adapter.
            if (Interface.IsOpen == false)
            {
                if (Interface.Open() == false)
                {
                    return false;
                }
            }


            String text = String.Format("Opened CAN device {0}", GetFriendlyPortName(false));
            CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, text);

            return true;
        }

        /// <summary>
        /// Is the serial port open?
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (Interface == null)
                {
                    return false;
                }
                return Interface.IsOpen;
            }
        }
        /// <summary>
        /// Close the serial port
        /// </summary>
        public override void Close()
        {
            if (Interface == null)
            {
                return;
            }
            Interface.Close();

            String text = String.Format("Closed CAN device {0}", GetFriendlyPortName(false));
            CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, text);
        }
        /// <summary>
        /// Return the port name with the LEGACY CAN device alias
        /// </summary>
        /// <returns></returns>
        public string GetLegacyPathName()
        {
            String name = "";
            if (Interface == null)
            {
                return name;
            }

            // This should not happen as the Builder should prevent it
            if (Interface.GetType() != typeof(EZUSBDevice) &&
                 Interface.GetType() != typeof(MBEUSBDevice))
            {
                return name;
            }

            name = Interface.Path;

            String txid = String.Format("{0:X08}", InterfaceTxId);
            String rxid = String.Format("{0:X08}", InterfaceRxId);
            String legacy;

            // Any adapter that is not EZUSB here is MBEUSB, because of the type check above.
            if (Interface.GetType() != typeof(EZUSBDevice))
            {
                legacy = String.Format("MBECAN,0,1,{0},0,2,{1}", txid, rxid);
            }
            else
            {
                legacy = String.Format("EZUSB,0,1,{0},0,2,{1}", txid, rxid);
            }

            // The legacy path is the adapter path, then '+', then the alias, e.g.
            // path+MBECAN,0,1,<tx>,0,2,<rx>.
            name += '+';
            name += legacy;


            return name;
        }
        /// <summary>
        /// Send the identification string command
        /// </summary>
        /// <param name="id">Manufacturer code</param>
        /// <returns>Device result</returns>
        public override DeviceResult GetIdentifier(out string id)
        {
            logstartmethod();

            id = null;

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[13];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 13;

            res = Transaction(3, 13, outbuf, inbuf, 50);

            if (res == DeviceResult.Success)
            {
                // The reply must be 228 (0xE4, command 4 with the reply bits set) followed by the
                // two function bytes echoed back. Otherwise the first byte is kept as the ECU
                // error code.
                if (inbuf[0] != 228 ||
                    inbuf[1] != 0 ||
                    inbuf[2] != 13)
                {
                    res = DeviceResult.Tertiary;
                    LastCANError = inbuf[0];
                }
            }

            if (res == DeviceResult.Success)
            {
                // Only bytes 3 to 11 form the identifier; the rest of the 13-byte reply is not
                // used.
                for (byte i = 0; i < 9; i++)
                {
                    id += (char)inbuf[3 + i];
                }
                Identifier = id;
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, String.Format("Id = {0}", id));
            }

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Get the development module identification string
        /// </summary>
        /// <param name="id">Manufacturer code</param>
        /// <returns>Device result</returns>
        public override DeviceResult GetBootBlockIdentifier(out string id)
        {
            id = null;

            return DeviceResult.NoSupport;
        }
        /// <summary>
        /// Get the device identification string - send the identification string and test for ok
        /// </summary>
        /// <param name="serial">Serial number string</param>
        /// <returns>Device result</returns>
        public override DeviceResult GetSerialNumber(out string serial)
        {
            logstartmethod();

            serial = null;

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[7];
            byte[] snb = new byte[8];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 94;

            res = Transaction(3, 7, outbuf, inbuf, 30);

            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 228 ||
                    inbuf[1] != 0 ||
                    inbuf[2] != 94)
                {
                    res = DeviceResult.Tertiary;
                    LastCANError = inbuf[0];
                }
                else
                {
                    // Four serial bytes fill the start of the 8-byte buffer, and the rest stays
                    // zero before translation.
                    for (byte i = 0; i < 4; i++)
                    {
                        snb[i] = inbuf[3 + i];
                    }
                    translateserialnumber(snb, out serial);
                    SerialNumber = serial;
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, String.Format("S/n = {0}", serial));
                }
            }

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Get the ASCII character string containing the Bill of Material number (04:01;9 bytes) (www:xxx:yyy:zz)
        /// </summary>
        /// <param name="bom">String serial number</param>
        /// <returns>Device result</returns>
        public override DeviceResult GetBillOfMaterialsNumber(out string bom)
        {
            logstartmethod();

            bom = null;

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[11];
            byte[] bomn = new byte[8];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = (byte)110;

            res = Transaction(3, 11, outbuf, inbuf, 30);

            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 228 ||
                    inbuf[1] != 0 ||
                    inbuf[2] != (byte)110)
                {
                    res = DeviceResult.Tertiary;
                    LastCANError = inbuf[0];
                }
                else
                {
                    for (byte i = 0; i < 8; i++)
                    {
                        bomn[i] = inbuf[3 + i];
                    }
                    translateserialnumber(bomn, out bom);
                    BillOfMaterialsNumber = bom;
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, String.Format("Bom = {0}", bom));
                }
            }
            logdeviceresult(res);

            return res;
        }

        // Realtime parameters

        /// <summary>
        /// Collect up to 47 bytes from the device (<see langword="GetRealtimeDataResult"/>)
        /// </summary>
        /// <param name="page">Which page to draw values from</param>
        /// <param name="nbytes">Number of bytes to collect</param>
        /// <param name="addresses">Their addresses</param>
        /// <param name="readdata">Where to put the data when done</param>
        /// <param name="timeout">Maximum time to wait</param>
        /// <returns><see langword="DeviceResult"/></returns>
        public override DeviceResult GetRealtimeData(byte page, byte nbytes, byte[] addresses, byte[] readdata, UInt16 timeout)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[64];
            byte[] inbuf = new byte[64];
            if (nbytes == 0)
            {
                logdeviceresult(DeviceResult.ParametersInvalid);
                return DeviceResult.ParametersInvalid;
            }
            // The byte count is capped at 47 so that the 6 header bytes plus the addresses fit one
            // 53-byte request and the reply stays within 48 bytes. Requests for more return only
            // 47 values.
            if (nbytes > 47)
            {
                nbytes = 47;
            }

            outbuf[0] = 1;
            outbuf[1] = 0;
            outbuf[2] = 0x00;
            outbuf[3] = 0x00;
            outbuf[4] = 0x00;
            outbuf[5] = page;

            for (byte i = 0; i < nbytes; i++)
            {
                // addresses must hold at least nbytes entries after the cap, and readdata must
                // hold the same number.
                outbuf[6 + i] = addresses[i];
            }
            // The wait is 3 ms per 8-byte frame, with one extra frame for the header. Example: 47
            // bytes gives 1 + 5, plus 1 for the remainder, which is 7 frames or 21 ms. Exactly 8
            // bytes gives 2 frames or 6 ms.
            byte n = (byte)(1 + nbytes / 8);
            if (nbytes % 8 > 0)
            {
                n++;
            }
            int wait = n * 3;
            DeviceResult res = BusyTransaction((byte)(6 + nbytes), (byte)(1 + nbytes), outbuf, inbuf, wait, timeout);

            if (res == DeviceResult.Success)
            {
                // 129 is 0x81, the realtime command byte 1 with the reply bit set.
                if (inbuf[0] != 129)
                {
                    LastCANError = inbuf[0];
                    res = DeviceResult.Tertiary;
                }
                else
                {
                    for (byte i = 0; i < nbytes; i++)
                    {
                        readdata[i] = inbuf[1 + i];
                    }
                }
            }

            logdeviceresult(res);

            return res;
        }

        /// <summary>
        /// Erase some or all of the code in any number of associated CPU codes (<see langword="EraseCodeResult"/>)
        /// </summary>       
        /// <returns>DeviceResult</returns>
        public override DeviceResult EraseCode(byte cpumask)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            Byte[] outbuf = new Byte[6];
            Byte[] inbuf = new Byte[8];

            outbuf[0] = 3;
            outbuf[1] = 1;
            outbuf[2] = cpumask;
            outbuf[3] = (byte)'E';
            outbuf[4] = (byte)'r';
            outbuf[5] = (byte)'a';
            
            // The three ASCII bytes after the cpu mask serve as a confirmation tag for the erase.
            // The final reply must be a length byte of 1 followed by 227.
            DeviceResult res = LongTransaction(6, 2, outbuf, inbuf, 300, CanResponseFunctionEcho.None, TransactionType.EraseCode, TransactionStage.ErasingCode, true);

            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 1 ||
                    inbuf[1] != 227)
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Download up to 47 bytes of code at a time
        /// </summary>
        /// <param name="cpumask">Devices affected</param>
        /// <param name="segment">Target segment</param>
        /// <param name="nbytes">Number of bytes in this line</param>
        /// <param name="address">Address in segment</param>
        /// <param name="code">Code of nbytes</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult DownloadCodeLine(byte cpumask, byte segment, byte nbytes, UInt16 address, byte[] code)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[64];
            byte[] inbuf = new byte[1];
            if (nbytes == 0 || code == null)
            {
                logdeviceresult(DeviceResult.ParametersInvalid);
                return DeviceResult.ParametersInvalid;
            }
            // The cap of 47 keeps 7 header bytes plus code within the 64-byte buffer and a
            // byte-sized length. code must hold at least the capped count.
            if (nbytes > 47)
            {
                nbytes = 47;
            }

            outbuf[0] = 3;
            outbuf[1] = 2;
            outbuf[2] = cpumask;
            outbuf[3] = segment;
            outbuf[4] = nbytes;
            // The address is sent big-endian.
            outbuf[5] = (byte)((address & 0xff00) >> 8);
            outbuf[6] = (byte)(address & 0x00ff);
            for (byte i = 0; i < nbytes; i++)
            {
                outbuf[7 + i] = code[i];
            }

            DeviceResult res = Transaction((byte)(7 + nbytes), 1, outbuf, inbuf, 10);
            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 227)
                {
                    LastCANError = inbuf[0];
                    res = DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Terminate the current download
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult TerminateCodeDownload()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            Byte[] outbuf = new Byte[8];
            Byte[] inbuf = new Byte[8];

            outbuf[0] = 3;
            outbuf[1] = 3;

            DeviceResult res = Transaction(2, 1, outbuf, inbuf, 150);
            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 227)
                {
                    LastCANError = inbuf[0];
                    return DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);
            return res;
        }

        /// <summary>
        /// Initiate a high speed code download
        /// </summary>
        /// <param name="cpumask">Devices affected</param>
        /// <param name="segment">Target segment</param>
        /// <param name="nbytes">Number of bytes in this buffer</param>
        /// <param name="address">Address in segment</param>
        /// <param name="timeout">Maximum time to wait (ms)</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult DownloadCodeBuffer(byte cpumask, byte segment, UInt16 nbytes, UInt16 address, UInt32 timeout)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res = Interface.StartBufferedCodeDownload(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, WriteGapTime, ReadTimeOut, nbytes, address, segment, cpumask);
            if (res != DeviceResult.Success)
            {
                logdeviceresult(res);
                return res;
            }

            ushort lastframe;
            // 57 is used here as the maximum bytes per transfer for code downloads, while the data
            // download and upload use 56 and 63.
            int wait = getwaitfordownloadbuffer(nbytes, 57, 30);
            res = Interface.WaitForTransferComplete(true, wait, timeout, out lastframe);

            // A Busy result from the wait means the transfer had not finished within timeout, so
            // it is reported as TimeOut.
            if (res == DeviceResult.Busy) // Assume timed out
            {
                res = DeviceResult.TimeOut;
            }

            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Initiate a high speed EE or RAM upload
        /// </summary>
        /// <param name="dataclass">Indicate type of data</param>
        /// <param name="segment">Target EE segment</param>
        /// <param name="nbytes">Number of bytes in this buffer</param>
        /// <param name="address">Address in segment</param>
        /// <param name="timeout">Maximum time to wait (ms)</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult UploadDataBuffer(DataClass dataclass, byte segment, UInt16 nbytes, UInt16 address, UInt32 timeout)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res = Interface.StartBufferedDataUpload(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, 0x00, ReadTimeOut, nbytes, address, segment, dataclass, WriteGapTime);
            if (res != DeviceResult.Success)
            {
                logdeviceresult(res);
                return res;
            }

            ushort lastframe;
            int wait = getwaitforuploadbuffer(nbytes, 63, 30);
            res = Interface.WaitForTransferComplete(false, wait, timeout, out lastframe);

            if (res == DeviceResult.Busy) // Assume timed out
            {
                res = DeviceResult.TimeOut;
            }
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Initiate a high speed EE or RAM download
        /// </summary>
        /// <param name="dataclass">Indicate type of data</param>
        /// <param name="segment">Target EE segment</param>
        /// <param name="nbytes">Number of bytes in this buffer</param>
        /// <param name="address">Address in segment</param>
        /// <param name="timeout">Maximum time to wait (ms)</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult DownloadDataBuffer(DataClass dataclass, byte segment, UInt16 nbytes, UInt16 address, UInt32 timeout)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res = Interface.StartBufferedDataDownload(InterfacePort, InterfaceTxMessage, InterfacePort, InterfaceRxMessage, 0x00, ReadTimeOut, nbytes, address, segment, dataclass, WriteGapTime);
            if (res != DeviceResult.Success)
            {
                logdeviceresult(res);
                return res;
            }

            ushort lastframe;
            int wait = getwaitfordownloadbuffer(nbytes, 56, 30);
            res = Interface.WaitForTransferComplete(false, wait, timeout, out lastframe);

            if (res == DeviceResult.Busy) // Assume timed out
            {
                res = DeviceResult.TimeOut;
            }

            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Terminate the current download
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult TerminateDataDownload()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            Byte[] outbuf = new Byte[8];
            Byte[] inbuf = new Byte[8];

            outbuf[0] = 2;
            outbuf[1] = 3;

            // The completion reply must be a 1 followed by 226.
            DeviceResult res = LongTransaction(2, 2, outbuf, inbuf, 30, CanResponseFunctionEcho.None, TransactionType.SendData, TransactionStage.ProgrammingData, true);
            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 1 ||
                    inbuf[1] != 226)
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }

            String identifier;
            // The adapter identifier is queried after the data download ends; its result and text
            // are ignored.
            Interface.GetIdentifier(out identifier);

            logdeviceresult(res);
            return res;
        }

        /// <summary>
        /// Send an unlock code to the device
        /// </summary>
        /// <param name="unlock">Unlock code combination e.g "ABC"</param>
        /// <returns>Device result</returns>
        public override DeviceResult SendUnlockCode(String unlock)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[7];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 30;
            outbuf[3] = 1;
            outbuf[4] = outbuf[5] = outbuf[6] = 0;

            // Up to three characters are sent and the unused positions stay zero. Longer codes are
            // truncated, and each character is truncated to its low byte.
            if (unlock.Length > 0) outbuf[4] = (byte)unlock[0];
            if (unlock.Length > 1) outbuf[5] = (byte)unlock[1];
            if (unlock.Length > 2) outbuf[6] = (byte)unlock[2];

            DeviceResult res = Transaction(7, 3, outbuf, inbuf, 15);
            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 228 ||
                    inbuf[1] != 0 ||
                    inbuf[2] != 30)
                {
                    LastCANError = inbuf[0];
                    res = DeviceResult.Tertiary;
                }
            }
            logdeviceresult(res);

            return (res);
        }

        /// <summary>
        /// Send the unlock code required to read protected data (eg secret algorithms)
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult UnlockProtectedData()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 32;

            DeviceResult res = Transaction(3, 3, outbuf, inbuf, 500);

            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 32)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// Send the lock code required to lock protected data (eg secret algorithms)
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult LockProtectedData()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 33;

            DeviceResult res = Transaction(3, 3, outbuf, inbuf, 500);

            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
            inbuf[1] != 0 ||
            inbuf[2] != 33)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        // Output test mode

        /// <summary>
        /// Start test on output (<see langword="TestResult"/>)
        /// </summary>
        /// <param name="outputid">Unique output ID</param>
        /// <param name="holdtime">Time in ms</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult TestOutput(UInt16 outputid, UInt16 holdtime)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            UInt16 timeout = 0;

            res = StartTestOutput(outputid, holdtime, out timeout);
            if (res == DeviceResult.Success)
            {
                res = CompleteTestOutput(timeout);
            }
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Test an analog input chnnel
        /// </summary>
        /// <param name="muxchannel">Channel on analog multiplexer</param>
        /// <param name="analogchannel">Analog channel 0,1 or both</param>
        /// <param name="minseen">Minimum read adc reading (12 bits)</param>
        /// <param name="maxseen">Maximum read adc reading</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult TestInput(byte muxchannel, byte analogchannel, out UInt16 minseen, out UInt16 maxseen)
        {
            maxseen = minseen = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            UInt16 timeout = 0;

            res = StartTestInput(muxchannel, analogchannel, out timeout);
            if (res == DeviceResult.Success)
            {
                res = CompleteTestInput(timeout, out minseen, out maxseen);
            }

            logdeviceresult(res);

            return res;
        }

        /// <summary>
        /// Start the processes of testing an output - note this is a long transaction - device responds with timeout, waits, then device responds with achknoledge
        /// </summary>
        /// <param name="outputid">ID of output</param>
        /// <param name="holdtime">Length of time to hold</param>
        /// <param name="timeout">Maximum time to wait before looking for response</param>
        /// <returns>Device Result</returns>
        public override DeviceResult StartTestOutput(UInt16 outputid, UInt16 holdtime, out UInt16 timeout)
        {
            byte[] outbuf = new byte[15];

            timeout = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 28;
            outbuf[3] = (byte)'O';
            outbuf[4] = (byte)'u';
            outbuf[5] = (byte)'t';
            outbuf[6] = (byte)'p';
            outbuf[7] = (byte)'u';
            outbuf[8] = (byte)'t';
            outbuf[9] = (byte)((outputid & 0xFF00) >> 8);
            outbuf[10] = (byte)(outputid & 0x00FF);
            // The output id is sent big-endian and then repeated byte-swapped. For example, 0x0102
            // goes out as 01 02 02 01, followed by the hold time big-endian.
            outbuf[11] = outbuf[10];
            outbuf[12] = outbuf[9];
            outbuf[13] = (byte)((holdtime & 0xFF00) >> 8);
            outbuf[14] = (byte)(holdtime & 0x00FF);

            // This is a long transaction whose acknowledge echoes the two function bytes. The
            // returned timeout is passed to CompleteTestOutput by the caller.
            DeviceResult res = StartLongTransaction(15, outbuf, 15, out timeout, CanResponseFunctionEcho.Word);

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Complete the testing an output - note this is a long transaction - device responds with timeout, waits, then device responds with achknoledge
        /// </summary>
        /// <param name="timeout">Maximum time to wait before looking for response</param>
        /// <returns>Device Result</returns>
        public override DeviceResult CompleteTestOutput(UInt16 timeout)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] inbuf = new byte[2];

            res = EndLongTransaction(timeout, 2, inbuf, CanResponseFunctionEcho.Word, TransactionType.SendCommand, TransactionStage.WaitingForConfirm);

            if (res == DeviceResult.Success)
            {
                // The completion frame is a length byte of 3 followed by 228.
                if (inbuf[0] != 3 ||
                    inbuf[1] != 228)
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Test an analog input chnnel
        /// </summary>
        /// <param name="muxchannel">Channel on analog multiplexer</param>
        /// <param name="analogchannel">Analog channel 0,1 or both</param>
        /// <param name="timeout">Maximum wait time (to complete)</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult StartTestInput(byte muxchannel, byte analogchannel, out UInt16 timeout)
        {
            timeout = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[15];

            String text;
            String analog;

            // Each channel is sent as one hex digit. Values above 15 produce two digits, and only
            // the first is used.
            text = String.Format("{0:X1}", muxchannel);
            analog = String.Format("{0:X1}", analogchannel);

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 28;
            outbuf[3] = (byte)'A';
            outbuf[4] = (byte)'D';
            outbuf[5] = (byte)'C';
            // The mux and analog digits are sent in mirrored order (mux, analog, analog, mux).
            outbuf[6] = (byte)text[0];
            outbuf[7] = (byte)analog[0];
            outbuf[8] = (byte)analog[0];
            outbuf[9] = (byte)text[0];

            DeviceResult res;

            res = StartLongTransaction(10, outbuf, 15, out timeout, CanResponseFunctionEcho.Word);
            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Complete the testing an analog input
        /// </summary>
        /// <param name="timeout">Maximum wait time for response</param>
        /// <param name="minseen">Minumum A to D value seen in ADC units units</param>
        /// <param name="maxseen">Maximum A to D value seen in ADC units</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult CompleteTestInput(UInt16 timeout, out UInt16 minseen, out UInt16 maxseen)
        {
            minseen = maxseen = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] inbuf = new byte[8];

            res = EndLongTransaction(timeout, 8, inbuf, CanResponseFunctionEcho.Word, TransactionType.SendCommand, TransactionStage.WaitingForConfirm);

            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 7 ||
                    inbuf[1] != 228 ||
                    inbuf[2] != 0 ||
                    inbuf[3] != 28)
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }
            // The maximum is read from bytes 4 and 5 and the minimum from bytes 6 and 7, both
            // big-endian. They are decoded even when the header check failed, so they only mean
            // something on Success.
            maxseen = (UInt16)(inbuf[4] << 8);
            maxseen += inbuf[5];
            minseen = (UInt16)(inbuf[6] << 8);
            minseen += inbuf[7];

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Activate an ecu function
        /// </summary>
        /// <param name="functioncode">Identification of function</param>
        /// <param name="functionstring">Arguments of function</param>
        /// <returns>Device result</returns>
        public override DeviceResult ECUFunction(UInt16 functioncode, String functionstring)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[64];
            byte[] inbuf = new byte[4];

            byte fch = (byte)((functioncode & 0xFF00) >> 8);
            byte fcl = (byte)(functioncode & 0x00FF);
            outbuf[0] = 4;
            outbuf[1] = fch;
            outbuf[2] = fcl;

            // functionstring must be short enough that 3 + its length fits the 64-byte buffer.
            // Characters are truncated to their low byte.
            for (byte i = 0; i < functionstring.Length; i++)
            {
                outbuf[3 + i] = (byte)functionstring[i];
            }

            res = LongTransaction((byte)(3 + functionstring.Length), 4, outbuf, inbuf, 50, CanResponseFunctionEcho.Word, TransactionType.SendCommand, TransactionStage.WaitingForConfirm, true);

            if (res == DeviceResult.Success)
            {
                // The reply must be a length of 3, 228, and the function code echoed back.
                if (inbuf[0] != 3 ||
                    inbuf[1] != 228 ||
                    inbuf[2] != fch ||
                    inbuf[3] != fcl )
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);

            return res;
        }

        // Programming

        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="serial">Serial number string</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetSerialNumber(String serial)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            // The string form must be exactly 8 characters, and each one must be an ASCII digit.
            if (serial == null || serial.Length != 8)
            {
                return DeviceResult.ParametersInvalid;
            }

            byte[] outbuf = new byte[64];
            byte[] inbuf = new byte[4];


            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 229;

            for (int i = 0; i < 8; i++)
            {
                outbuf[3 + i] = (byte)serial[i];

                if (outbuf[3 + i] < '0' || outbuf[3 + i] > '9')
                {
                    return DeviceResult.ParametersInvalid;
                }
            }

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            // A first reply byte of 67 means the ECU declined the write. It is reported as Ignored
            // rather than as an error.
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 229)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="serial">Serial number</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetSerialNumber(UInt16 serial)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[11];
            byte[] inbuf = new byte[4];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 229;
            for (int i = 0; i < 8; i++)
            {
                outbuf[3 + i] = 0;
            }
            // Numeric serials are sent little-endian in bytes 3 and 4, with the remaining bytes
            // zero.
            outbuf[3] = (byte)((serial & 0x00ff) >> 0);
            outbuf[4] = (byte)((serial & 0xff00) >> 8);

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 229)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="serial">Serial number</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetSerialNumber(UInt32 serial)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[11];
            byte[] inbuf = new byte[4];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 229;
            for (int i = 0; i < 8; i++)
            {
                outbuf[3 + i] = 0;
            }
            // The 32-bit serial is little-endian, e.g. 0x12345678 goes out as 78 56 34 12,
            // followed by four zero bytes.
            outbuf[3] = (byte)((serial & 0x000000ff) >> 0);
            outbuf[4] = (byte)((serial & 0x0000ff00) >> 8);
            outbuf[5] = (byte)((serial & 0x00ff0000) >> 16);
            outbuf[6] = (byte)((serial & 0xff000000) >> 24);

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 229)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="bom">Bill of materials number</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetBillOfMaterialsNumber(String bom)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            if (bom == null || bom.Length != 8)
            {
                return DeviceResult.ParametersInvalid;
            }

            byte[] outbuf = new byte[64];
            byte[] inbuf = new byte[4];


            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 230;

            for (int i = 0; i < 8; i++)
            {
                // Unlike the serial number, the 8 bill-of-materials characters are not restricted
                // to digits.
                outbuf[3 + i] = (byte)bom[i];
            }

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 230)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="bom">Bill of materials number</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetBillOfMaterialsNumber(UInt16 bom)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[11];
            byte[] inbuf = new byte[4];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 230;
            for (int i = 0; i < 8; i++)
            {
                outbuf[3 + i] = 0;
            }
            outbuf[3] = (byte)((bom & 0x00ff) >> 0);
            outbuf[4] = (byte)((bom & 0xff00) >> 8);

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 230)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="bom">Bill of materials number</param>
        /// <returns>Device result</returns>
        public override DeviceResult SetBillOfMaterialsNumber(UInt32 bom)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[11];
            byte[] inbuf = new byte[4];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 230;
            for (int i = 0; i < 8; i++)
            {
                outbuf[3 + i] = 0;
            }
            // The same little-endian layout as the 32-bit serial number is used here.
            outbuf[3] = (byte)((bom & 0x000000ff) >> 0);
            outbuf[4] = (byte)((bom & 0x0000ff00) >> 8);
            outbuf[5] = (byte)((bom & 0x00ff0000) >> 16);
            outbuf[6] = (byte)((bom & 0xff000000) >> 24);

            DeviceResult res = Transaction(11, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] == 67)
            {
                return DeviceResult.Ignored;
            }
            else
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 230)
                {
                    return DeviceResult.Tertiary;
                }
            }

            return DeviceResult.Success;
        }
        /// <summary>
        /// ECU programming function
        /// </summary>
        /// <param name="value">Virtual knob position</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult SetVirtualMappingKnob(UInt16 value)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[7];
            byte[] inbuf = new byte[4];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 34;
            outbuf[3] = (byte)(value >> 8);
            outbuf[4] = (byte)(value & 0x00ff);

            // The timeout argument only matters when the ECU reports seconds; true keeps the
            // reported value in milliseconds.
            DeviceResult res = LongTransaction(5, 4, outbuf, inbuf, 5, CanResponseFunctionEcho.Word, TransactionType.None, TransactionStage.NotStarted, true);

            if (res == DeviceResult.Success)
            {
                // The reply is checked from byte 1; byte 0 is the length byte and is not checked.
                if (inbuf[1] != 228 ||
                inbuf[2] != 0 ||
                inbuf[3] != 34)
                {
                    LastCANError = inbuf[1];
                    res = DeviceResult.Tertiary;
                }
            }
            logdeviceresult(res);
            return res;
        }

        // Diagnostic cmds

        /// <summary>
        /// Get the customer SW level
        /// </summary>
        /// <param name="level">Software level out</param>
        /// <returns>Device Result</returns>
        public override DeviceResult GetCustomerSoftwareLevel(out UInt32 level)
        {
            level = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[13];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 14;

            // Only 7 of the 13 buffer bytes are requested. Three bytes are read as the level.
            res = Transaction(3, 7, outbuf, inbuf, 30);
            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 228 ||
                inbuf[1] != 0 ||
                inbuf[2] != 14)
                {
                    LastCANError = inbuf[0];
                    return DeviceResult.Tertiary;
                }

                for (byte i = 0; i < 3; i++)
                {
                    // The level is built big-endian from 3 bytes, e.g. 01 02 03 gives 0x010203 =
                    // 66051.
                    level <<= 8;
                    level += inbuf[3 + i];
                }
            }
            logdeviceresult(res);
            return res;
        }

        /// <summary>
        /// Report the size and logging capacity in bytes (see API manual for capacities)
        /// </summary>
        /// <param name="type">Media type 0-RAM, 1-EEPROM, 2-FILESYSTEM</param>
        /// <param name="capacity">Capacity in bytes</param>
        /// <param name="channels">Number of channels (of the same type)</param>
        /// <param name="conditions">Number of time and condition channels</param>
        /// <param name="parameter1">Parameter 1</param>
        /// <param name="parameter2">Parameter 2</param>
        /// <param name="headersize">Size of the header (key file)</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult GetDataLoggerProperties(out byte type, out UInt32 capacity, out byte channels, out byte conditions, out byte parameter1, out byte parameter2, out UInt16 headersize)
        {
            type = 0xff;
            capacity = 0;
            channels = conditions = parameter1 = parameter2 = 0;
            headersize = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[14];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 112;

            DeviceResult res = Transaction(3, 14, outbuf, inbuf, 150);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
            inbuf[1] != 0 ||
            inbuf[2] != 112)
            {
                return DeviceResult.Tertiary;
            }

            type = inbuf[3];
            // Big-endian 32-bit value. A top byte of 0x80 or more makes the int sum negative, and
            // the unchecked cast to UInt32 restores the original bits.
            capacity = (UInt32)((inbuf[4] << 24) + (inbuf[5] << 16) + (inbuf[6] << 8) + inbuf[7]);
            channels = inbuf[8];
            conditions = inbuf[9];
            parameter1 = inbuf[10];
            parameter2 = inbuf[11];
            // The header size is big-endian in bytes 12 and 13.
            headersize = (UInt16)((inbuf[12] << 8) + inbuf[13]);

            return DeviceResult.Success;
        }

        /// <summary>
        /// Report the logging system status, if it is running, the number of bytes
        /// logged so far and the current writing address.
        /// </summary>
        /// <param name="status">Status code (see DEVAPI manual)</param>
        /// <param name="bytesused">Total number of bytes used so far</param>
        /// <param name="currentaddress">Current write address</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult GetLoggingSystemStatus(out byte status, out UInt32 bytesused, out UInt32 currentaddress)
        {
            status = 0xff;
            bytesused = 0;
            currentaddress = 0;

            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[12];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 113;

            DeviceResult res = Transaction(3, 12, outbuf, inbuf, 30);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
            inbuf[1] != 0 ||
            inbuf[2] != 113)
            {
                return DeviceResult.Tertiary;
            }

            status = inbuf[3];
            // The byte count and the address are both big-endian 32-bit values.
            bytesused = (UInt32)((inbuf[4] << 24) + (inbuf[5] << 16) + (inbuf[6] << 8) + inbuf[7]);
            currentaddress = (UInt32)((inbuf[8] << 24) + (inbuf[9] << 16) + (inbuf[10] << 8) + inbuf[11]);

            return DeviceResult.Success;
        }

        /// <summary>
        /// Start logging (will not occur if hardware configuration prevents it)
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult StartLogging()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 114;

            DeviceResult res = Transaction(3, 3, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            // Byte 1 of the reply is not checked for the logger commands.
            if (inbuf[0] != 228 ||
            inbuf[2] != 114)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Stop logging
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult StopLogging()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 115;

            DeviceResult res = Transaction(3, 3, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
            inbuf[2] != 115)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Clear the data logger - must stop bfore clearing
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult ClearLogging()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[3];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 116;

            DeviceResult res = Transaction(3, 3, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            if (inbuf[0] != 228 ||
            inbuf[2] != 116)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Start high speed upload of logging data
        /// </summary>
        /// <param name="dataclass">Type of segment to upload 0-eeprom, 6-ram, 7-filesystem</param>
        /// <param name="startsegment">Data segment number</param>
        /// <param name="numbersegments">Number of segments</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult StartHighSpeedUpload(DataClass dataclass, UInt16 startsegment, UInt16 numbersegments)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[7];
            UInt16 timeout = 0;

            outbuf[0] = 5;
            outbuf[1] = 0;
            outbuf[2] = (byte)dataclass;
            outbuf[3] = (byte)(startsegment >> 8);
            outbuf[4] = (byte)(startsegment & 0xFF);
            outbuf[5] = (byte)(numbersegments >> 8);
            outbuf[6] = (byte)(numbersegments & 0xff);

            // The acknowledge echoes one function byte. The timeout it carries is discarded, and
            // the upload data is read separately.
            res = StartLongTransaction(7, outbuf, 10, out timeout, CanResponseFunctionEcho.Byte);

            logdeviceresult(res);

            return res;
        }
        /// <summary>
        /// Cancel high speed upload of logging data
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult CancelHighSpeedUpload()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[2];
            byte[] inbuf = new byte[2];

            outbuf[0] = 5;
            outbuf[1] = 1;

            DeviceResult res = Transaction(2, 2, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }

            // 229 is the accepted reply for this cancel.
            if (inbuf[0] != 229)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Set a temporary baud rate for the CAN bus
        /// </summary>
        /// <param name="bitrate">Bits per second</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult SetBaudRate(CANBaudRate bitrate)
        {
            logstartmethod();
            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[3];
            byte[] inbuf = new byte[2];

            outbuf[0] = 5;
            outbuf[1] = 2;
            // The enum value is sent directly as the rate code, so the enum order must match the
            // ECU's codes. The adapter speed is not changed here.
            outbuf[2] = (byte)bitrate;

            DeviceResult res = Transaction(3, 2, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            // 133 followed by the subcommand byte is the expected reply.
            if (inbuf[0] != 133 ||
            inbuf[1] != 2)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Popup back to the default 500kbps baud rate
        /// </summary>
        /// <returns>DeviceResult</returns>
        public override DeviceResult ReturnToDefaultBaudRate()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[2];
            byte[] inbuf = new byte[2];

            outbuf[0] = 5;
            outbuf[1] = 3;

            DeviceResult res = Transaction(2, 2, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] != 133 ||
            inbuf[1] != 3)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Set the real time clock (if installed)
        /// </summary>
        /// <param name="year">Year 0-4095</param>
        /// <param name="month">Month 1-12</param>
        /// <param name="day">Day 1-31</param>
        /// <param name="hour">Hour 0-23</param>
        /// <param name="minute">Minute 0-59</param>
        /// <param name="second">Seconds 0-59</param>
        /// <param name="millisecond">Millisecond 0-999</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult SetRealtimeClock(UInt16 year, byte month, byte day, byte hour, byte minute, byte second, UInt16 millisecond)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }
            if (year > 4095 || month < 1 || month > 12 || day < 1 || day > 31 ||
                hour > 23 || minute > 59 || second > 59 || millisecond > 999)
            {
                return Core.DeviceResult.ParametersInvalid;
            }

            // The masks have no effect after the range check. They document the packed widths:
            // year 12 bits, month 4, day 5, hour 5, minute 6, second 6, millisecond 10, which is
            // 48 bits in six bytes.
            year &= 0x0fff;
            month &= 0x0f;
            day &= 0x1f;
            hour &= 0x1f;
            minute &= 0x3f;
            second &= 0x3f;
            millisecond &= 0x3ff;

            DeviceResult res;
            byte[] outbuf = new byte[9];
            byte[] inbuf = new byte[7];

            outbuf[0] = 4;
            outbuf[1] = 0;
            outbuf[2] = 69;
            // Packing is big-endian and bit-contiguous, and the byte casts drop bits already
            // placed in the previous byte. For example, hour 13 (01101) puts 011 in the low bits
            // of byte 5 and 01 in the top two bits of byte 6.
            outbuf[3] = (byte)(year >> 4);
            outbuf[4] = (byte)((year << 4) + month);
            outbuf[5] = (byte)((day << 3) + (hour >> 2));
            outbuf[6] = (byte)((hour << 6) + minute);
            outbuf[7] = (byte)((second << 2) + (millisecond >> 8));
            outbuf[8] = (byte)(millisecond);

            res = Transaction(9, 3, outbuf, inbuf, 40);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] != 228 ||
            inbuf[1] != 0 ||
            inbuf[2] != 69)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        /// <summary>
        /// Read the diskfile header (if not already uploading in high speed)
        /// </summary>
        /// <param name="nfile">File number</param>
        /// <param name="header">Header data buffer</param>
        /// <returns>DeviceResult</returns>
        public override DeviceResult ReadDiskLoggerFileHeader(UInt32 nfile, byte[] header)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }
            if (header == null)
            {
                logdeviceresult(DeviceResult.ParametersInvalid);
                return DeviceResult.ParametersInvalid;
            }
            if (header.Length == 0 || header.Length > 254)
            {
                logdeviceresult(DeviceResult.ParametersInvalid);
                return DeviceResult.ParametersInvalid;
            }

            byte[] outbuf = new byte[7];
            // The header length is limited to 254 so that 1 + length still fits the byte count
            // passed to Transaction. The extra first byte is the status.
            byte[] inbuf = new byte[1 + header.Length];

            outbuf[0] = 5;
            outbuf[1] = 4;
            outbuf[2] = (byte)(nfile >> 24);
            outbuf[3] = (byte)(nfile >> 16);
            outbuf[4] = (byte)(nfile >> 8);
            outbuf[5] = (byte)(nfile & 0xff);
            outbuf[6] = (byte)header.Length;

            DeviceResult res;

            // The wait allows 5 ms plus about 1 ms per 7-byte frame, e.g. a 64-byte header waits 5
            // + 9 + 1 = 15 ms.
            int wait = 5 + (header.Length / 7 + 1);

            res = Transaction(7, (byte)(1 + header.Length), outbuf, inbuf, wait);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            // The status byte 133 is 0x85, i.e. the group-5 command with the reply bit pattern
            // used by the other group-5 replies here.
            if (inbuf[0] != 133)
            {
                return DeviceResult.Tertiary;
            }

            Array.Copy(inbuf, 1, header, 0, header.Length);

            return DeviceResult.Success;
        }

        /// <summary>
        /// Start a file read to the host (use CAN Capture to process datastream)
        /// </summary>
        /// <param name="filenumber">File number to return</param>
        /// <returns></returns>
        public override DeviceResult StartDiskLoggerFileRead(UInt32 filenumber)
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            DeviceResult res;
            byte[] outbuf = new byte[6];
            byte[] inbuf = new byte[2];

            outbuf[0] = 5;
            outbuf[1] = 5;
            outbuf[2] = (byte)(filenumber >> 24);
            outbuf[3] = (byte)(filenumber >> 16);
            outbuf[4] = (byte)(filenumber >> 8);
            outbuf[5] = (byte)(filenumber & 0xff);

            res = Transaction(6, 2, outbuf, inbuf, 50);

            if (res == DeviceResult.Success)
            {
                if (inbuf[0] != 133)
                {
                    res = DeviceResult.Tertiary;
                }
            }

            logdeviceresult(res);

            return res;
        }

        /// <summary>
        /// Cancel the file upload
        /// </summary>
        /// <returns></returns>
        public override DeviceResult CancelDiskLoggerFileRead()
        {
            logstartmethod();

            if (IsOpen == false)
            {
                logdeviceresult(DeviceResult.NoPort);
                return DeviceResult.NoPort;
            }

            byte[] outbuf = new byte[2];
            byte[] inbuf = new byte[2];

            outbuf[0] = 5;
            outbuf[1] = 6;

            DeviceResult res = Transaction(2, 2, outbuf, inbuf, 500);
            if (res != DeviceResult.Success)
            {
                return res;
            }
            if (inbuf[0] != 229)
            {
                return DeviceResult.Tertiary;
            }

            return DeviceResult.Success;
        }

        #endregion

        #region Protected Constants

        /// <summary>
        /// The number of function code bytes the ECU echoes in an acknowledge. It is added to the 3
        /// fixed bytes when sizing and parsing the reply.
        /// </summary>
        protected enum CanResponseFunctionEcho : int { None = 0, Byte = 1, Word = 2 };

        #endregion

        #region USB Interface CAN requests

        // These pass thru to the USB interface device

        /// <summary>
        /// Get the size of the USB Interface buffer
        /// </summary>
        /// <returns></returns>
        public UInt16 GetUSBInterfaceBufferSize()
        {
            if (Interface == null)
            {
                return 0;
            }

            // A cached buffer size is returned first. The adapter is only queried when no size is
            // cached and the adapter is open.
            if (Interface.LastBufferSize > 0)
            {
                return Interface.LastBufferSize;
            }

            if (Interface.IsOpen == false)
            {
                return 0;
            }

            UInt16 nbytes;

            Interface.GetBufferSize(out nbytes);

            return nbytes;
        }
        /// <summary>
        /// Write data from the specified block in the USB Interface Buffer
        /// </summary>
        /// <param name="nbytes">Number of bytes</param>
        /// <param name="data">Where they come from</param>
        /// <returns>DeviceResult</returns>
        public DeviceResult WriteDataToUSBInterfaceBuffer(uint nbytes, byte[] data)
        {
            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            // The transfer is bounded by the last known buffer size.
            return Interface.WriteBlockToBuffer(nbytes, data, Interface.LastBufferSize);
        }
        /// <summary>
        /// Read data from the USB Interface Buffer
        /// </summary>
        /// <param name="nbytes">Number of bytes</param>
        /// <param name="data">WHere to put them</param>
        /// <returns>DeviceResult</returns>
        public DeviceResult ReadDataFromUSBInterfaceBuffer(uint nbytes, byte[] data)
        {
            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            return Interface.ReadBlockFromBuffer(nbytes, data, Interface.LastBufferSize);
        }
        /// <summary>
        /// Change the CAN baud rate
        /// </summary>
        /// <param name="bitrate">Bits per second of CAN bus</param>
        /// <returns>DeviceResult</returns>
        public DeviceResult SetInterfaceCANBaudRate(CANBaudRate bitrate)
        {
            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            return Interface.SetCANBaud(0, bitrate);
        }
        /// <summary>
        /// Start CAN data capture
        /// </summary>
        /// <param name="messagetype">Standard/Extended can Id</param>
        /// <param name="canid">Can id</param>
        /// <param name="timeout">Maximum time to wait in ms (0-disabled)</param>
        /// <returns>DeviceResult</returns>
        public DeviceResult StartInterfaceCANCapture(CANMessageType messagetype, UInt32 canid, UInt16 timeout)
        {
            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            return Interface.StartCANMessageCapture(messagetype, canid, timeout);
        }
        /// <summary>
        /// Stop CAN data capture
        /// </summary>
        /// <returns>DeviceResult</returns>
        public DeviceResult StopInterfaceCANCapture()
        {
            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            return Interface.StopCANMessageCapture();
        }
        /// <summary>
        /// Read from the Interface circular buffer
        /// </summary>
        /// <param name="data">All available data</param>
        /// <returns>DeviceResult</returns>
        public DeviceResult ReadInterfaceCircularBuffer(out byte[] data)
        {
            data = null;

            if (Interface == null)
            {
                return DeviceResult.NoPort;
            }

            return Interface.ReadDataFromCircularBuffer(out data);
        }

        /// <summary>
        /// Return an EZUSB or MBEUSB interface
        /// </summary>
        /// <returns></returns>
        public USBDevice GetInterface()
        {
            return Interface;
        }

        #endregion

    }
}
