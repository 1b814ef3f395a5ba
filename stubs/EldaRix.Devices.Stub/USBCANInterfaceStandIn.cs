// STAND-IN DEVICE (tests only): a RENTEVAN USB-CAN interface with one LoggingECUStandIn on its CAN
// port. It is no rebuilt interface: in place of the USB pipes, Transaction answers the request
// blocks that USBDevice sends for the online logger jobs (identity, supported classes, buffer
// size, CAN speed and message slots, single-frame CAN transactions, CAN capture into the circular
// buffer). Frames reach the ECU only on the slot ids and bus speed it uses, as on a real bus.
using System;
using System.Collections.Generic;

using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.USB;

namespace EldaRix.Devices.Stub
{
    public class USBCANInterfaceStandIn : MBEUSBDevice
    {
        /// <summary>
        /// Supported-classes bitmap, class n at byte n/8, bit 7-(n%8): classes 0-6 (description,
        /// CAN, buffer, single-frame and buffered CAN transfers) and 14 (CAN capture).
        /// </summary>
        static readonly byte[] Classes = new byte[] { 0xFE, 0x02 };
        public const ushort InternalBufferSize = 4096;

        public LoggingECUStandIn ECU { get; private set; }
        readonly string m_identifier;
        readonly string m_serialnumber;

        CANBaudRate m_busspeed = CANBaudRate.Default;
        readonly Dictionary<byte, uint> m_messageids = new Dictionary<byte, uint>();
        byte[] m_frameresult;
        bool m_capturing;
        uint m_captureid;
        readonly Queue<byte> m_circularbuffer = new Queue<byte>();

        /// <param name="serialnumber">Eight ASCII digits</param>
        public USBCANInterfaceStandIn(Device parent, string identifier, string serialnumber, LoggingECUStandIn ecu)
            : base(parent)
        {
            m_identifier = identifier;
            m_serialnumber = serialnumber;
            ECU = ecu;
            Path = @"\\?\usb#vid_fefe&pid_0001#stand-in";
        }

        /// <summary>
        /// Opening needs no OS handle: the pipes are marked open.
        /// </summary>
        public override bool Open()
        {
            Close();
            OpenBase();
            PortHandle = InputHandle = OutputHandle = new IntPtr(1);
            return true;
        }

        public override void Close()
        {
            PortHandle = InputHandle = OutputHandle = new IntPtr(-1);
            base.Close();
        }

        public override bool Transaction(byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes)
        {
            ninbytes = 0;
            if (!IsOpen || outdata == null || noutbytes < 2 || indata == null)
                return false;
            byte[] args = new byte[noutbytes - 2];
            Array.Copy(outdata, 2, args, 0, args.Length);

            byte[] payload;
            USBResponse status = request((MBEUSBRequestClass)outdata[0], outdata[1], args, ninexpected, out payload);
            indata[0] = (byte)status;
            if (payload != null)
                payload.CopyTo(indata, 1);
            ninbytes = (uint)(1 + (payload == null ? 0 : payload.Length));
            return true;
        }

        USBResponse request(MBEUSBRequestClass cls, byte fn, byte[] args, uint ninexpected, out byte[] payload)
        {
            payload = null;
            switch (cls)
            {
                case MBEUSBRequestClass.BasicDeviceDescription:
                    if (fn == (byte)MBEUSBRequestFunction.GetIdentifier)
                        payload = ascii(m_identifier, 9);
                    else if (fn == (byte)MBEUSBRequestFunction.GetSerialNumber)
                        payload = ascii(m_serialnumber, 8);
                    else if (fn == (byte)MBEUSBRequestFunction.GetSupportedClasses)
                    {
                        payload = new byte[32];
                        Classes.CopyTo(payload, 0);
                    }
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

                case MBEUSBRequestClass.ExtendedDeviceDescription:
                    if (fn != (byte)MBEUSBRequestFunction.GetDeviceType)
                        return USBResponse.UnsupportedFunction;
                    payload = new byte[] { (byte)DeviceFunction.CANInterface };
                    return USBResponse.Success;

                case MBEUSBRequestClass.BasicCAN:
                    if (fn == (byte)MBEUSBRequestFunction.SetCANBaudRate)
                        m_busspeed = (CANBaudRate)args[1];
                    else if (fn == (byte)MBEUSBRequestFunction.SetCANMessage)
                        m_messageids[args[1]] = bigendian(args, 2);
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

                case MBEUSBRequestClass.BufferAccessAndControl:
                    if (fn == (byte)MBEUSBRequestFunction.GetBufferSize)
                        payload = new byte[] { (byte)(InternalBufferSize >> 8), (byte)(InternalBufferSize & 0xFF) };
                    else if (fn == (byte)MBEUSBRequestFunction.SetBufferPointer)
                    {
                    }
                    else if (fn == (byte)MBEUSBRequestFunction.ReadDataFromCircularBuffer)
                    {
                        int n = Math.Min(m_circularbuffer.Count, (int)ninexpected);
                        payload = new byte[n];
                        for (int i = 0; i < n; i++)
                            payload[i] = m_circularbuffer.Dequeue();
                    }
                    else if (fn == (byte)MBEUSBRequestFunction.ClearCircularBuffer)
                        m_circularbuffer.Clear();
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

                case MBEUSBRequestClass.MBECANSingleFrameTransactions:
                    if (fn == (byte)MBEUSBRequestFunction.StartSingleFrameTransaction)
                    {
                        singleframe(args);
                        return USBResponse.Success;
                    }
                    if (fn == (byte)MBEUSBRequestFunction.ReadSingleFrameTransaction)
                    {
                        if (m_frameresult == null)
                            return USBResponse.NullData;
                        payload = m_frameresult;
                        return USBResponse.Success;
                    }
                    return USBResponse.UnsupportedFunction;

                case MBEUSBRequestClass.CANMessageCapture:
                    if (fn == (byte)MBEUSBRequestFunction.StartCANMessageCapture)
                    {
                        m_captureid = bigendian(args, 1);
                        m_capturing = true;
                    }
                    else if (fn == (byte)MBEUSBRequestFunction.StopCANMessageCapture)
                        m_capturing = false;
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;
            }
            return USBResponse.UnsupportedClass;
        }

        /// <summary>
        /// Sends the request on the transmit slot's id and collects up to the requested number of
        /// reply bytes on the receive slot's id: [txport, txmsg, nwrite, gap, rxport, rxmsg,
        /// nread, timeout(2), data].
        /// </summary>
        void singleframe(byte[] args)
        {
            byte nwrite = args[2];
            byte nread = args[6];
            byte[] frame = new byte[nwrite];
            Array.Copy(args, 9, frame, 0, nwrite);

            uint txid, rxid;
            byte[] reply = null, stream = null;
            if (m_messageids.TryGetValue(args[1], out txid) && txid == ECU.RequestId && samespeed())
            {
                reply = ECU.Receive(frame, out stream);
                if (!m_messageids.TryGetValue(args[5], out rxid) || rxid != ECU.ReplyId)
                    reply = null;
            }
            if (stream != null && m_capturing && m_captureid == ECU.StreamId)
            {
                foreach (byte b in stream)
                    m_circularbuffer.Enqueue(b);
            }

            int n = reply == null ? 0 : Math.Min(reply.Length, nread);
            m_frameresult = new byte[2 + n];
            m_frameresult[0] = (byte)(reply == null ? USBCANResult.LastReadTimedOut : USBCANResult.Success);
            m_frameresult[1] = (byte)n;
            if (n > 0)
                Array.Copy(reply, 0, m_frameresult, 2, n);
        }

        bool samespeed()
        {
            return CANDevice.AreCANSpeedsEquivalent(m_busspeed, ECU.Speed);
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
    }
}
