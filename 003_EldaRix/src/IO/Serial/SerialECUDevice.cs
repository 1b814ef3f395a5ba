using System;
using System.Text;

namespace EldaRix.IO.Serial
{
    /// <summary>
    /// An ECU on a serial (RS232) port. Each request is one command character followed by its
    /// arguments (multi-byte values most significant byte first, strings ending in CR). Short
    /// replies are a fixed number of bytes or one status character: '0' done, 'L' security locked,
    /// 'P' PIN required. Identifiers are 9 characters, '#9...' when running and '#8...' in boot
    /// mode. Erases, uploads and downloads only start here: SerialECUSystem then waits for the
    /// erase characters ('E' or '0' for code, 'S' for data) and reads or writes the Intel-hex
    /// lines with the methods of SerialDevice. No description of this protocol is at hand:
    /// the command characters are worked out from the callers (SerialECUSystem,
    /// DeviceSearchEngine, TestProcedure).
    /// </summary>
    public class SerialECUDevice : SerialDevice
    {
        // -------------------------------------------------------------------
        // command characters
        const byte CmdIdentifier = (byte)'I';
        const byte CmdBootBlockIdentifier = (byte)'B';
        const byte CmdSerialNumber = (byte)'N';
        const byte CmdUnlock = (byte)'U';
        const byte CmdSetSecurityCode = (byte)'K';
        const byte CmdGetSecurityCode = (byte)'k';
        const byte CmdLock = (byte)'X';
        const byte CmdEraseCode = (byte)'E';
        const byte CmdEraseData = (byte)'D';
        const byte CmdBaudRate = (byte)'R';
        const byte CmdMemoryStatus = (byte)'M';
        const byte CmdShortUpload = (byte)'u';
        const byte CmdLongUpload = (byte)'l';
        const byte CmdDownload = (byte)'d';
        const byte CmdRealtimePage = (byte)'G';
        const byte CmdRealtime = (byte)'V';
        const byte CmdRealtime16 = (byte)'W';
        const byte CmdVirtualKnob = (byte)'J';
        const byte CmdCommand = (byte)'C';

        /// <summary>
        /// Speed the ECU answers at after power-up and after every transfer
        /// </summary>
        public const int DefaultBaudRate = 4800;
        /// <summary>
        /// Milliseconds to wait for the first byte of a reply, and between its bytes
        /// </summary>
        public int ReplyTimeout = 500;
        public int InterCharTimeout = 50;

        // -------------------------------------------------------------------
        // constructors
        public SerialECUDevice(Device parent) : base(parent) { }

        /// <summary>
        /// Opens at the current speed, or at DefaultBaudRate when the port is closed.
        /// </summary>
        public override bool Open()
        {
            int baud = BaudRate;
            return Open(baud > 0 ? baud : DefaultBaudRate);
        }

        // -------------------------------------------------------------------
        // request/reply

        /// <summary>
        /// Sends a request and reads nreply bytes of reply. Bytes already streaming in before the
        /// request give PortStreaming; a reply that is the request and nothing more gives Echo.
        /// </summary>
        protected DeviceResult transact(byte[] request, byte[] reply, int nreply, int timeout)
        {
            if (!IsOpen)
                return DeviceResult.NoPort;

            int ndiscarded;
            ReadAndDiscard(64, out ndiscarded, 1, 1);
            if (ndiscarded == 64)
                return DeviceResult.PortStreaming;

            Write(request.Length, request);
            if (nreply == 0)
                return DeviceResult.Success;

            int nread;
            ReadWithTimeout(nreply, reply, out nread, timeout, InterCharTimeout);
            if (nread == 0)
                return DeviceResult.NoResponse;

            bool echo = nread == request.Length;
            for (int i = 0; i < nread && i < request.Length; i++)
            {
                if (reply[i] != request[i])
                {
                    echo = false;
                    break;
                }
            }
            if (echo)
                return DeviceResult.Echo;
            if (nread < nreply)
                return DeviceResult.ShortResponse;
            return DeviceResult.Success;
        }

        /// <summary>
        /// Sends a request whose reply is one status character.
        /// </summary>
        protected DeviceResult acknowledged(byte[] request, int timeout)
        {
            byte[] reply = new byte[1];
            DeviceResult result = transact(request, reply, 1, timeout);
            if (result != DeviceResult.Success)
                return result;
            return resultfromstatus(reply[0]);
        }

        protected static DeviceResult resultfromstatus(byte status)
        {
            switch ((char)status)
            {
                case '0':
                    return DeviceResult.Success;
                case 'L':
                    return DeviceResult.SecurityLocked;
                case 'P':
                    return DeviceResult.PINCoded;
                default:
                    return DeviceResult.InvalidResponse;
            }
        }

        protected static byte[] request(byte command, params byte[] args)
        {
            byte[] data = new byte[1 + args.Length];
            data[0] = command;
            Array.Copy(args, 0, data, 1, args.Length);
            return data;
        }

        protected static byte[] request(byte command, string text)
        {
            if (text == null)
                text = "";
            byte[] data = new byte[text.Length + 2];
            data[0] = command;
            Encoding.ASCII.GetBytes(text, 0, text.Length, data, 1);
            data[data.Length - 1] = 0x0D;
            return data;
        }

        // -------------------------------------------------------------------
        // identification

        public DeviceResult GetIdentifier(out string id)
        {
            id = null;
            byte[] reply = new byte[9];
            DeviceResult result = transact(request(CmdIdentifier), reply, 9, ReplyTimeout);
            if (result == DeviceResult.Success)
            {
                id = Encoding.ASCII.GetString(reply, 0, 9);
                Identifier = id;
            }
            logdeviceresult(result);
            return result;
        }

        public DeviceResult GetBootBlockIdentifier(out string id)
        {
            id = null;
            byte[] reply = new byte[8];
            DeviceResult result = transact(request(CmdBootBlockIdentifier), reply, 8, ReplyTimeout);
            if (result == DeviceResult.Success)
            {
                // Only printable characters are kept, as for the USB boot block identifier.
                id = "";
                for (int i = 0; i < 8; i++)
                    if (reply[i] >= 32)
                        id += (char)reply[i];
                BootBlockIdentifier = id;
            }
            logdeviceresult(result);
            return result;
        }

        public DeviceResult GetSerialNumber(out string serial)
        {
            serial = null;
            byte[] reply = new byte[8];
            DeviceResult result = transact(request(CmdSerialNumber), reply, 8, ReplyTimeout);
            if (result == DeviceResult.Success)
            {
                translateserialnumber(reply, out serial);
                SerialNumber = serial;
            }
            logdeviceresult(result);
            return result;
        }

        // -------------------------------------------------------------------
        // security

        public DeviceResult SendSecurityCode(string code)
        {
            return acknowledged(request(CmdUnlock, code), ReplyTimeout);
        }

        public DeviceResult SetSecurityCode(string code)
        {
            return acknowledged(request(CmdSetSecurityCode, code), ReplyTimeout);
        }

        public DeviceResult SendLockCode(string code)
        {
            return acknowledged(request(CmdLock, code), ReplyTimeout);
        }

        /// <summary>
        /// The reply is the code followed by CR.
        /// </summary>
        public DeviceResult GetSecurityCode(out string code)
        {
            code = null;
            byte[] reply = new byte[33];
            DeviceResult result = transact(request(CmdGetSecurityCode), reply, 0, ReplyTimeout);
            if (result != DeviceResult.Success)
                return result;
            int nread;
            if (!ReadWithTimeoutUntilChar(reply.Length, reply, 0x0D, out nread, ReplyTimeout, InterCharTimeout))
                return nread == 0 ? DeviceResult.NoResponse : DeviceResult.ShortResponse;
            code = Encoding.ASCII.GetString(reply, 0, nread - 1);
            return DeviceResult.Success;
        }

        // -------------------------------------------------------------------
        // erase, speed and memory

        /// <summary>
        /// Starts the code erase: 'L' legacy transfer, 'B' block erase, 'A' whole chip. The ECU
        /// answers when the erase is done.
        /// </summary>
        public DeviceResult StartErasingCode(bool blockerase, bool legacy)
        {
            byte mode = legacy ? (byte)'L' : (blockerase ? (byte)'B' : (byte)'A');
            return transact(request(CmdEraseCode, mode), null, 0, 0);
        }

        /// <summary>
        /// Starts the data erase; the ECU answers 'S' when it is done.
        /// </summary>
        public DeviceResult StartErasingData()
        {
            return transact(request(CmdEraseData), null, 0, 0);
        }

        /// <summary>
        /// Asks the ECU for a new speed (in hundreds of baud); after its '0' at the old speed the
        /// port changes to the new one.
        /// </summary>
        public DeviceResult SetECUBaudRate(int baud)
        {
            ushort hundreds = (ushort)(baud / 100);
            DeviceResult result = acknowledged(request(CmdBaudRate, (byte)(hundreds >> 8), (byte)hundreds), ReplyTimeout);
            if (result == DeviceResult.Success)
                BaudRate = baud;
            return result;
        }

        public DeviceResult CheckMemoryStatus(byte page, byte offset, out MemoryStatus status)
        {
            status = MemoryStatus.Invalid;
            byte[] reply = new byte[2];
            DeviceResult result = transact(request(CmdMemoryStatus, page, offset), reply, 2, ReplyTimeout);
            if (result == DeviceResult.Success)
                status = (MemoryStatus)((reply[0] << 8) | reply[1]);
            return result;
        }

        // -------------------------------------------------------------------
        // data transfers

        /// <summary>
        /// Requests the data from start to end of segment 0; the ECU answers with Intel-hex lines
        /// and a terminator line, or with 'P', 'L' or 'M'.
        /// </summary>
        public DeviceResult SendShortUploadRequest(ushort start, ushort end, ushort pin)
        {
            return transact(request(CmdShortUpload, (byte)(start >> 8), (byte)start, (byte)(end >> 8), (byte)end, (byte)(pin >> 8), (byte)pin), null, 0, 0);
        }

        /// <summary>
        /// As the short request with 32-bit addresses (segment in the upper 16 bits).
        /// </summary>
        public DeviceResult SendLongUploadRequest(uint start, uint end, ushort pin)
        {
            return transact(request(CmdLongUpload, (byte)(start >> 24), (byte)(start >> 16), (byte)(start >> 8), (byte)start,
                (byte)(end >> 24), (byte)(end >> 16), (byte)(end >> 8), (byte)end, (byte)(pin >> 8), (byte)pin), null, 0, 0);
        }

        /// <summary>
        /// Asks the ECU to take Intel-hex data lines; '0' means it is ready for them.
        /// </summary>
        public DeviceResult SendDownloadRequest(ushort pin)
        {
            return acknowledged(request(CmdDownload, (byte)(pin >> 8), (byte)pin), ReplyTimeout);
        }

        // -------------------------------------------------------------------
        // realtime

        /// <summary>
        /// Selects the high address byte of the realtime variables read next.
        /// </summary>
        public void SetRealtimePage(byte page)
        {
            transact(request(CmdRealtimePage, page), null, 0, 0);
        }

        /// <summary>
        /// Reads n bytes, one from each low address byte given.
        /// </summary>
        public DeviceResult GetRealtimeVariable(byte n, byte[] addresses, byte[] data, int timeout)
        {
            if (n == 0 || addresses == null || data == null || addresses.Length < n || data.Length < n)
                return DeviceResult.ParametersInvalid;
            byte[] args = new byte[n + 1];
            args[0] = n;
            Array.Copy(addresses, 0, args, 1, n);
            return transact(request(CmdRealtime, args), data, n, timeout);
        }

        /// <summary>
        /// Reads the 16-bit value at an address, low byte first.
        /// </summary>
        public DeviceResult Get16bitRealtimeVariable(byte high, byte low, out ushort value, int timeout)
        {
            value = 0;
            byte[] reply = new byte[2];
            DeviceResult result = transact(request(CmdRealtime16, high, low), reply, 2, timeout);
            if (result == DeviceResult.Success)
                value = (ushort)(reply[0] | (reply[1] << 8));
            return result;
        }

        public DeviceResult SendVirtualKnobPosition(ushort position)
        {
            return acknowledged(request(CmdVirtualKnob, (byte)(position >> 8), (byte)position), ReplyTimeout);
        }

        // -------------------------------------------------------------------
        // commands

        /// <summary>
        /// Sends a command code and its text. A proceed character other than 0 must come back
        /// before the command counts as started.
        /// </summary>
        public DeviceResult SendCommand(byte code, byte proceed, string command)
        {
            byte[] text = request(code, command);
            byte[] data = request(CmdCommand, text);
            if (proceed == 0)
                return transact(data, null, 0, 0);
            byte[] reply = new byte[1];
            DeviceResult result = transact(data, reply, 1, ReplyTimeout);
            if (result == DeviceResult.Success && reply[0] != proceed)
                result = DeviceResult.InvalidResponse;
            return result;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for the confirm character of a command (none is
        /// awaited when it is 0). With purge, whatever the ECU sends after it is dropped.
        /// </summary>
        public DeviceResult CompleteCommand(byte confirm, int timeout, bool purge)
        {
            if (confirm == 0)
                return DeviceResult.Success;
            if (!IsOpen)
                return DeviceResult.NoPort;
            byte[] reply = new byte[1];
            int nread;
            ReadWithTimeout(1, reply, out nread, timeout, 0);
            if (nread == 0)
                return DeviceResult.TimeOut;
            if (purge)
                Purge();
            return reply[0] == confirm ? DeviceResult.Success : DeviceResult.InvalidResponse;
        }

        // -------------------------------------------------------------------
        // boot strap

        /// <summary>
        /// After the CPU has acknowledged the boot strap, announces the loader that follows: 'C'
        /// (common, with boot block) or 'X' (XC2000) and the loader length.
        /// </summary>
        public DeviceResult SendBootStrap(BootStrapType type, ushort loaderlength)
        {
            byte kind = type == BootStrapType.XC ? (byte)'X' : (byte)'C';
            if (!IsOpen)
                return DeviceResult.NoPort;
            byte[] data = request(kind, (byte)(loaderlength >> 8), (byte)loaderlength);
            Write(data.Length, data);
            return DeviceResult.Success;
        }
    }
}
