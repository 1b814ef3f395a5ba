// STAND-IN DEVICE (tests only): a RENTEVAN USB-CAN interface with one LoggingECUStandIn on its CAN
// port. It is no rebuilt interface: in place of the USB pipes, Transaction answers the request
// blocks that USBDevice sends for the online logger, data and code jobs (identity, supported
// classes, buffer size and access, CAN speed, message slots and received messages, single-frame
// CAN transactions, buffered data upload/download and code download, CAN capture into the
// circular buffer). Frames reach the ECU only on the slot ids and bus speed it uses, as on a real
// bus.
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
        readonly Dictionary<byte, byte[]> m_received = new Dictionary<byte, byte[]>();
        readonly byte[] m_buffer = new byte[InternalBufferSize];
        int m_pointer;
        USBCANResult m_transferresult;
        int m_transferdone;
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
                    else if (fn == (byte)MBEUSBRequestFunction.RecieveCANMessage)
                    {
                        byte[] frame;
                        if (!m_received.TryGetValue(args[1], out frame))
                            return USBResponse.NullData;
                        m_received.Remove(args[1]);
                        payload = new byte[9];
                        payload[0] = (byte)frame.Length;
                        frame.CopyTo(payload, 1);
                    }
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

                case MBEUSBRequestClass.BufferAccessAndControl:
                    if (fn == (byte)MBEUSBRequestFunction.GetBufferSize)
                        payload = new byte[] { (byte)(InternalBufferSize >> 8), (byte)(InternalBufferSize & 0xFF) };
                    else if (fn == (byte)MBEUSBRequestFunction.SetBufferPointer)
                        m_pointer = (args[0] << 8) | args[1];
                    else if (fn == (byte)MBEUSBRequestFunction.ReadDataFromBuffer)
                    {
                        payload = new byte[1 + args[0]];
                        payload[0] = args[0];
                        Array.Copy(m_buffer, m_pointer, payload, 1, args[0]);
                        m_pointer += args[0];
                    }
                    else if (fn == (byte)MBEUSBRequestFunction.WriteDataToBuffer)
                    {
                        Array.Copy(args, 1, m_buffer, m_pointer, args[0]);
                        m_pointer += args[0];
                        payload = new byte[] { args[0] };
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

                case MBEUSBRequestClass.MBECANProtocolBufferedCodeDownload:
                    if (fn == (byte)MBEUSBRequestFunction.StartBufferedCodeDownload)
                        buffered(cls, fn, args);
                    else if (fn == (byte)MBEUSBRequestFunction.GetCodeDownloadProgress)
                        payload = transferprogress();
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

                case MBEUSBRequestClass.MBECANProtocolBufferedDataTransfer:
                    if (fn == (byte)MBEUSBRequestFunction.StartBufferedDataUpload || fn == (byte)MBEUSBRequestFunction.StartBufferedDataDownload)
                        buffered(cls, fn, args);
                    else if (fn == (byte)MBEUSBRequestFunction.GetDataTransferProgress)
                        payload = transferprogress();
                    else
                        return USBResponse.UnsupportedFunction;
                    return USBResponse.Success;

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
        /// nread, timeout(2), data]. A frame the ECU sends later waits in the receive slot.
        /// </summary>
        void singleframe(byte[] args)
        {
            byte nwrite = args[2];
            byte nread = args[6];
            byte[] frame = new byte[nwrite];
            Array.Copy(args, 9, frame, 0, nwrite);

            byte[] reply = null, stream = null, finished = null;
            if (reaches(args[1], ECU.RequestId) && samespeed())
            {
                reply = ECU.Receive(frame, out stream, out finished);
                if (!reaches(args[5], ECU.ReplyId))
                    reply = finished = null;
            }
            if (stream != null && m_capturing && m_captureid == ECU.StreamId)
            {
                foreach (byte b in stream)
                    m_circularbuffer.Enqueue(b);
            }
            if (finished != null)
                m_received[args[5]] = finished;

            int n = reply == null ? 0 : Math.Min(reply.Length, nread);
            m_frameresult = new byte[2 + n];
            m_frameresult[0] = (byte)(reply == null ? USBCANResult.LastReadTimedOut : USBCANResult.Success);
            m_frameresult[1] = (byte)n;
            if (n > 0)
                Array.Copy(reply, 0, m_frameresult, 2, n);
        }

        /// <summary>
        /// Runs a buffered transfer with the ECU between the internal buffer (from offset 0) and
        /// the ECU's memory: [txport, txmsg, rxport, rxmsg, sector or gap, timeout(2), nbytes(2),
        /// address(2), segment, class or cpu mask, gap].
        /// </summary>
        void buffered(MBEUSBRequestClass cls, byte fn, byte[] args)
        {
            int n = (args[7] << 8) | args[8];
            ushort address = (ushort)((args[9] << 8) | args[10]);
            byte[] block = new byte[n];
            Array.Copy(m_buffer, block, n);
            bool done = false;
            m_transferresult = USBCANResult.LastReadTimedOut;
            if (reaches(args[1], ECU.RequestId) && reaches(args[3], ECU.ReplyId) && samespeed())
            {
                if (cls == MBEUSBRequestClass.MBECANProtocolBufferedCodeDownload)
                    done = ECU.DownloadCode(args[11], address, block);
                else if (fn == (byte)MBEUSBRequestFunction.StartBufferedDataDownload)
                    done = ECU.Download((DataClass)args[12], args[11], address, block);
                else
                {
                    block = ECU.Upload((DataClass)args[12], args[11], address, n);
                    done = block != null;
                    if (done)
                        block.CopyTo(m_buffer, 0);
                }
                m_transferresult = done ? USBCANResult.Success : USBCANResult.InvalidHighLevel;
            }
            m_transferdone = done ? n : 0;
        }

        /// <summary>
        /// The last buffered transfer: its CAN result and the bytes it moved.
        /// </summary>
        byte[] transferprogress()
        {
            return new byte[] { (byte)m_transferresult, (byte)(m_transferdone >> 8), (byte)m_transferdone };
        }

        bool reaches(byte message, uint id)
        {
            uint slotid;
            return m_messageids.TryGetValue(message, out slotid) && slotid == id;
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
