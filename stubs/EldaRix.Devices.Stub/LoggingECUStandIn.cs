// STAND-IN DEVICE (tests only): an ECU with a Type3 disk logger, a data memory and a code area on
// a CAN bus. It is no rebuilt ECU: it answers the CAN requests that MBECANDevice makes for the
// online logger jobs (identify, serial number, logger properties and status, start/stop/clear
// logging, file header, file read, high-speed logger upload) and for the data and code jobs
// (code erase, end of code download, end of data download), and takes the buffered data and code
// transfers the USB-CAN interface runs. Its logger files are a folder of "%08X.raw" files; a clear
// deletes them. Everything else goes unanswered.
using System;
using System.Collections.Generic;
using System.IO;

using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.Logging.Onboard;

namespace EldaRix.Devices.Stub
{
    /// <summary>
    /// An ECU on one RENTEVAN CAN channel. It listens on the channel's transmit id, answers on
    /// its receive id and streams logger files on StreamId.
    /// </summary>
    public class LoggingECUStandIn
    {
        /// <summary>
        /// Logger files are 64 KiB: 128 sectors of 512 bytes.
        /// </summary>
        public const int FileSize = 0x10000;
        public const int SectorsPerFile = 128;
        public const byte LoggerType = (byte)DataLoggerType.Type3;

        public string Identifier { get; private set; }
        public uint SerialNumber { get; private set; }
        public uint RequestId { get; private set; }
        public uint ReplyId { get; private set; }
        public uint StreamId { get; private set; }
        public CANBaudRate Speed { get; private set; }
        public string LoggerFolder { get; private set; }
        public bool IsLogging { get; private set; }
        /// <summary>
        /// Chipfile data, segment 0.
        /// </summary>
        public byte[] Data { get; private set; }
        /// <summary>
        /// Code, segments 0-3 from address 0; an erase sets it to 0xFF.
        /// </summary>
        public byte[] Code { get; private set; }

        /// <summary>
        /// Data blocks downloaded (address, bytes); they are programmed when the download ends.
        /// </summary>
        readonly List<KeyValuePair<ushort, byte[]>> m_download = new List<KeyValuePair<ushort, byte[]>>();

        public LoggingECUStandIn(string identifier, uint serialnumber, byte channel, CANBaudRate speed, string loggerfolder)
        {
            uint tx, rx;
            CANDevice.RENTEVANChannelToCANIds(channel, out tx, out rx);
            // The host transmits on tx and listens on rx, so the ECU does the opposite.
            RequestId = tx;
            ReplyId = rx;
            StreamId = 0x70A;
            Identifier = identifier;
            SerialNumber = serialnumber;
            Speed = speed;
            LoggerFolder = loggerfolder;
            IsLogging = true;
            Data = new byte[0x10000];
            Code = new byte[0x40000];
        }

        /// <summary>
        /// Handles one request frame. Returns the reply (null when the ECU does not answer); a file
        /// or logger upload also returns the bytes it streams on StreamId, and a long job (code
        /// erase, end of data download) the frame it sends when the job is done.
        /// </summary>
        public byte[] Receive(byte[] request, out byte[] stream, out byte[] finished)
        {
            stream = null;
            finished = null;
            if (request.Length >= 6 && request[0] == 3 && request[1] == 1 && request[3] == 'E' && request[4] == 'r' && request[5] == 'a')
            {
                if (request[2] != 0)
                {
                    for (int i = 0; i < Code.Length; i++)
                        Code[i] = 0xFF;
                }
                finished = new byte[] { 1, 227 };
                return longjob(request[0]);
            }
            if (request.Length >= 2 && request[0] == 3 && request[1] == 3)
                return new byte[] { 227 };
            if (request.Length >= 2 && request[0] == 2 && request[1] == 3)
            {
                foreach (KeyValuePair<ushort, byte[]> block in m_download)
                    block.Value.CopyTo(Data, block.Key);
                m_download.Clear();
                finished = new byte[] { 1, 226 };
                return longjob(request[0]);
            }
            if (request.Length >= 3 && request[0] == 4 && request[1] == 0)
            {
                switch (request[2])
                {
                    case 13:
                        return reply4(request[2], ascii(Identifier, 10));
                    case 94:
                        return reply4(request[2], BitConverter.GetBytes(SerialNumber));
                    case 112:
                        return reply4(request[2], loggerproperties());
                    case 113:
                        return reply4(request[2], loggerstatus());
                    case 114:
                        IsLogging = true;
                        return reply4(request[2], new byte[0]);
                    case 115:
                        IsLogging = false;
                        return reply4(request[2], new byte[0]);
                    case 116:
                        foreach (string path in Directory.GetFiles(LoggerFolder, "*.raw"))
                            File.Delete(path);
                        return reply4(request[2], new byte[0]);
                }
                return null;
            }
            if (request.Length >= 7 && request[0] == 5 && request[1] == 0 && request[2] == (byte)DataClass.Logger)
            {
                // Logger segments are the disk's files: segment n is file n. The acknowledge
                // echoes the function byte.
                uint first = (uint)((request[3] << 8) | request[4]);
                uint count = (uint)((request[5] << 8) | request[6]);
                List<byte> segments = new List<byte>();
                for (uint n = first; n < first + count; n++)
                {
                    byte[] file = readfile(n);
                    if (file == null)
                        return null;
                    segments.AddRange(file);
                }
                stream = segments.ToArray();
                return new byte[] { 0xC5, request[1], 0x03, 0xE8 };
            }
            if (request.Length >= 7 && request[0] == 5 && request[1] == 4)
            {
                byte[] file = readfile(bigendian(request, 2));
                if (file == null)
                    return null;
                byte[] reply = new byte[1 + request[6]];
                reply[0] = 0x85;
                Array.Copy(file, 0, reply, 1, request[6]);
                return reply;
            }
            if (request.Length >= 6 && request[0] == 5 && request[1] == 5)
            {
                stream = readfile(bigendian(request, 2));
                if (stream == null)
                    return null;
                return new byte[] { 0x85, 5 };
            }
            if (request.Length >= 2 && request[0] == 5 && request[1] == 6)
                return new byte[] { 0xE5, 6 };
            return null;
        }

        /// <summary>
        /// A buffered upload the interface runs: nbytes of chipfile data from the address; null for
        /// other memory.
        /// </summary>
        public byte[] Upload(DataClass dataclass, byte segment, ushort address, int nbytes)
        {
            if (dataclass != DataClass.Chipfile || segment != 0 || address + nbytes > Data.Length)
                return null;
            byte[] data = new byte[nbytes];
            Array.Copy(Data, address, data, 0, nbytes);
            return data;
        }

        /// <summary>
        /// A buffered data download the interface runs; false for other memory.
        /// </summary>
        public bool Download(DataClass dataclass, byte segment, ushort address, byte[] data)
        {
            if (dataclass != DataClass.Chipfile || segment != 0 || address + data.Length > Data.Length)
                return false;
            m_download.Add(new KeyValuePair<ushort, byte[]>(address, data));
            return true;
        }

        /// <summary>
        /// A buffered code download the interface runs; false past the code area.
        /// </summary>
        public bool DownloadCode(byte segment, ushort address, byte[] code)
        {
            int start = (segment << 16) + address;
            if (start + code.Length > Code.Length)
                return false;
            code.CopyTo(Code, start);
            return true;
        }

        /// <summary>
        /// The acknowledge of a long job: the command with its top two bits set and the time the
        /// job may take (1000 ms).
        /// </summary>
        static byte[] longjob(byte command)
        {
            return new byte[] { (byte)(0xC0 | command), 0x03, 0xE8 };
        }

        static byte[] reply4(byte function, byte[] data)
        {
            byte[] reply = new byte[3 + data.Length];
            reply[0] = 0xE4;
            reply[1] = 0;
            reply[2] = function;
            data.CopyTo(reply, 3);
            return reply;
        }

        static byte[] ascii(string text, int length)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < text.Length && i < length; i++)
                data[i] = (byte)text[i];
            return data;
        }

        static uint bigendian(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        static void putbigendian(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Numbers of the files on the logger disk, in order.
        /// </summary>
        List<uint> filenumbers()
        {
            List<uint> numbers = new List<uint>();
            foreach (string path in Directory.GetFiles(LoggerFolder, "*.raw"))
            {
                uint n;
                if (uint.TryParse(Path.GetFileNameWithoutExtension(path), System.Globalization.NumberStyles.HexNumber, null, out n))
                    numbers.Add(n);
            }
            numbers.Sort();
            return numbers;
        }

        /// <summary>
        /// A file as the disk holds it: 64 KiB, erased (0xFF) past what was written.
        /// </summary>
        byte[] readfile(uint n)
        {
            string path = Path.Combine(LoggerFolder, string.Format("{0:X8}.raw", n));
            if (!File.Exists(path))
                return null;
            byte[] data = new byte[FileSize];
            for (int i = 0; i < data.Length; i++)
                data[i] = 0xFF;
            byte[] written = File.ReadAllBytes(path);
            Array.Copy(written, data, Math.Min(written.Length, FileSize));
            return data;
        }

        /// <summary>
        /// Type, capacity in sectors (every file slot of the disk), channels, conditions, two
        /// parameters (0 and 1, which a Type2DataLogger reads as a timebase of 1) and the header
        /// size.
        /// </summary>
        byte[] loggerproperties()
        {
            List<uint> numbers = filenumbers();
            uint nfiles = numbers.Count == 0 ? 0 : numbers[numbers.Count - 1] + 1;
            byte[] data = new byte[11];
            data[0] = LoggerType;
            putbigendian(data, 1, nfiles * SectorsPerFile);
            data[5] = 64;
            data[8] = 1;
            data[9] = 0x02;
            data[10] = 0x00;
            return data;
        }

        /// <summary>
        /// Logging state, sectors used up to the write position (the end of the written data in
        /// the newest file) and that position as file number and offset.
        /// </summary>
        byte[] loggerstatus()
        {
            List<uint> numbers = filenumbers();
            uint sectors = 0, address = 0;
            if (numbers.Count > 0)
            {
                uint newest = numbers[numbers.Count - 1];
                byte[] file = readfile(newest);
                int end = file.Length;
                while (end > 0 && file[end - 1] == 0xFF)
                    end--;
                sectors = newest * SectorsPerFile + (uint)((end + 511) / 512);
                address = (newest << 16) + (uint)end;
            }
            byte[] data = new byte[9];
            data[0] = (byte)(IsLogging ? 1 : 0);
            putbigendian(data, 1, sectors);
            putbigendian(data, 5, address);
            return data;
        }
    }
}
