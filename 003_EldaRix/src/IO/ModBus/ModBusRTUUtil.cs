using System;
using System.Text;

namespace EldaRix.IO.ModBus
{
    /// <summary>
    /// Builds Modbus RTU request frames and checks their replies: slave address, function code,
    /// big-endian fields, then the CRC-16 low byte first.
    /// </summary>
    public static class ModBusRTUUtil
    {
        /// <summary>
        /// Outcome of checking a reply frame
        /// </summary>
        public enum Result
        {
            Success,
            /// <summary>
            /// Fewer bytes than the frame needs
            /// </summary>
            ShortFrame,
            /// <summary>
            /// The CRC does not match the frame
            /// </summary>
            CRCFail,
            /// <summary>
            /// The device answered with an exception code
            /// </summary>
            DeviceException,
            /// <summary>
            /// The reply is for another function or has the wrong size
            /// </summary>
            InvalidReply
        }

        /// <summary>
        /// The supply is the only unit on its link and is addressed as 0.
        /// </summary>
        const byte SlaveAddress = 0x00;
        const byte ReadHoldingRegisters = 0x03;
        const byte WriteSingleCoil = 0x05;
        const byte WriteSingleRegister = 0x06;

        /// <summary>
        /// Modbus CRC-16: polynomial 0xA001 (reflected 0x8005), starting at 0xFFFF.
        /// </summary>
        static ushort computecrc(byte[] data, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        static byte[] frame(byte function, ushort first, ushort second)
        {
            byte[] data = new byte[8];
            data[0] = SlaveAddress;
            data[1] = function;
            data[2] = (byte)(first >> 8);
            data[3] = (byte)first;
            data[4] = (byte)(second >> 8);
            data[5] = (byte)second;
            ushort crc = computecrc(data, 6);
            data[6] = (byte)crc;
            data[7] = (byte)(crc >> 8);
            return data;
        }

        public static byte[] WriteCoil(ushort reg, bool on)
        {
            return frame(WriteSingleCoil, reg, on ? (ushort)0xFF00 : (ushort)0x0000);
        }

        public static byte[] WriteRegister(ushort reg, ushort value)
        {
            return frame(WriteSingleRegister, reg, value);
        }

        public static byte[] ReadRegister(ushort reg, ushort words)
        {
            return frame(ReadHoldingRegisters, reg, words);
        }

        /// <summary>
        /// Checks a reply to the given function: an exception reply is five bytes, a write reply
        /// eight, a read reply three plus its byte count plus the CRC.
        /// </summary>
        static Result check(byte[] data, int n, byte function)
        {
            if (data == null || n < 5)
                return Result.ShortFrame;
            int size;
            if (data[1] == (byte)(function | 0x80))
                size = 5;
            else if (data[1] != function)
                return Result.InvalidReply;
            else if (function == ReadHoldingRegisters)
                size = 3 + data[2] + 2;
            else
                size = 8;
            if (n < size)
                return Result.ShortFrame;
            ushort crc = computecrc(data, size - 2);
            if (data[size - 2] != (byte)crc || data[size - 1] != (byte)(crc >> 8))
                return Result.CRCFail;
            if (size == 5)
                return Result.DeviceException;
            return Result.Success;
        }

        public static Result GetWriteCoil(byte[] data, int n)
        {
            return check(data, n, WriteSingleCoil);
        }

        public static Result GetWriteRegister(byte[] data, int n)
        {
            return check(data, n, WriteSingleRegister);
        }

        public static Result GetRegisterU16(byte[] data, int n, out ushort value)
        {
            value = 0;
            Result r = check(data, n, ReadHoldingRegisters);
            if (r != Result.Success)
                return r;
            if (data[2] < 2)
                return Result.InvalidReply;
            value = (ushort)((data[3] << 8) | data[4]);
            return Result.Success;
        }

        /// <summary>
        /// A float is two registers holding an IEEE 754 single, most significant byte first.
        /// </summary>
        public static Result GetRegisterFloat(byte[] data, int n, out double value)
        {
            value = 0.0;
            Result r = check(data, n, ReadHoldingRegisters);
            if (r != Result.Success)
                return r;
            if (data[2] < 4)
                return Result.InvalidReply;
            byte[] f = new byte[] { data[6], data[5], data[4], data[3] };
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(f);
            value = BitConverter.ToSingle(f, 0);
            return Result.Success;
        }

        /// <summary>
        /// A string is ASCII, two characters a register, ending at the first NUL.
        /// </summary>
        public static Result GetRegisterString(byte[] data, int n, out string value)
        {
            value = null;
            Result r = check(data, n, ReadHoldingRegisters);
            if (r != Result.Success)
                return r;
            int len = 0;
            while (len < data[2] && data[3 + len] != 0)
                len++;
            value = Encoding.ASCII.GetString(data, 3, len).Trim();
            return Result.Success;
        }
    }
}
