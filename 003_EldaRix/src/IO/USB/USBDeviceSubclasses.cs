using System;
using System.Collections.Generic;

namespace EldaRix.IO.USB
{
    /// <summary>
    /// Generic class for RENTEVAN USB style devices
    /// </summary>
    public class MBEUSBDevice: USBDevice
    {
        //CONSTANTS
        /// <summary>
        /// Timeout for read 
        /// </summary>
        public static uint UsbAsyncReadTimeout = 250;
        /// <summary>
        /// Timeout for write
        /// </summary>
        public static uint UsbAsyncWriteTimeout = 250;
        //DATA MEMBERS
        /// <summary>
        /// Input handle for I/O calls
        /// </summary>
        protected IntPtr InputHandle;
        /// <summary>
        /// Output handle for I/O calls
        /// </summary>
        protected IntPtr OutputHandle;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent device</param>
        public MBEUSBDevice(Device parent):
            base(parent)
        {
            // Reset puts all handles into the not-open state before any Open call.
            Reset();
        }
        /// <summary>
        /// Reset the Unit and pipe handles to invalid
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The value -1 marks a handle as not open, and every I/O path checks for it before
            // use.
            InputHandle = new IntPtr(-1);
            OutputHandle = new IntPtr(-1);
        }
        /// <summary>
        /// Open data pipes
        /// </summary>
        /// <returns>True if open succeeds</returns>
        public override bool Open()
        {
            // close it first
            Close();
            // see if open succeeds
            base.Open();
            // make sure we got a valid device path
            if (Path == null|Path=="")
                return false;
            // get main handle to channel
            PortHandle = Win32.Win32API.CreateFileA(this.Path, Win32.Win32API.GENERIC_READ | Win32.Win32API.GENERIC_WRITE,
                0, IntPtr.Zero, Win32.Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            
            // check for failure
            if ((int)PortHandle == -1)
            {
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, "Failed to open main USB handle.");
                return false;
            }
            // compose path to input pipe and get the handle
            String IPath = string.Format(@"{0}\PIPE00", this.Path);
            // Data pipes are opened for overlapped I/O, since Read and Write wait on an event with
            // a timeout rather than blocking.
            InputHandle = Win32.Win32API.CreateFileA(IPath, Win32.Win32API.GENERIC_READ | Win32.Win32API.GENERIC_WRITE,
                0, IntPtr.Zero, Win32.Win32API.OPEN_EXISTING, Win32.Win32API.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            
            // check for failure
            if ((int)InputHandle == -1)
            {
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, "Failed to open USB input pipe.");
                // The main handle is already open at this point, so Close releases it before
                // returning failure.
                Close();
                return false;
            }
            // compose path to output pipe and get the handle
            String OPath = string.Format(@"{0}\PIPE01", this.Path);
            OutputHandle = Win32.Win32API.CreateFileA(OPath, Win32.Win32API.GENERIC_READ | Win32.Win32API.GENERIC_WRITE,
                0, IntPtr.Zero, Win32.Win32API.OPEN_EXISTING, Win32.Win32API.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            
            // check for failure
            if ((int)OutputHandle == -1)
            {
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, "Failed to open USB output pipe.");
                Close();
                return false;
            }
            // got it all - return success
            String msg;
            msg = string.Format("Opened RENTEVAN-USB path {0}", this.Path);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, msg);
            return true;
        }
        /// <summary>
        /// Close pipes
        /// </summary>
        public override void Close()
        {
            // close the input pipe
            if ((int)InputHandle != -1)
                Win32.Win32API.CloseHandle(InputHandle);
            // Handles are set back to -1 after closing so a repeated Close or Open never closes
            // the same handle twice.
            InputHandle = new IntPtr(-1);
            // close the output pipe
            if ((int)OutputHandle != -1)
                Win32.Win32API.CloseHandle(OutputHandle);
            OutputHandle = new IntPtr(-1);
            // close the main channel
            //Bug: sometimes the main handle gets damaged with heavy traffic. We need to check it's still there.
            //It doesn't affect disconnection, so, zap it.
            if ((int)PortHandle != -1)
            {
                try
                {
                    // The handle is checked again inside the try and any exception from the close
                    // is swallowed, so Close always goes on to reset the state and call the base
                    // class.
                    if ((int)PortHandle != -1)
                    {
                        try
                        {
                            Win32.Win32API.CloseHandle(PortHandle);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ToString(); // So it compiles and silently consumes the exception.
                }


                // The close note is logged only when a main handle was actually open.
                String msg;
                msg = string.Format("Closed RENTEVAN-USB path {0}", this.Path);
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, msg);
            }
            // PortHandle is reset even when the close failed, so later calls see the device as
            // closed.
            PortHandle = new IntPtr(-1);
            base.Close();
        }
        /// <summary>
        /// Cross-platform call to read from a device
        /// </summary>
        /// <param name="n">Maximum number of bytes to read</param>
        /// <param name="data">Byte array to store data into</param>
        /// <param name="nread">Number of bytes actually read</param>
        /// <returns>True if successful</returns>
        public virtual bool Read(uint n, byte[] data, out uint nread)
        {
            nread = 0;
            // validate handle
            if (InputHandle == new IntPtr(-1) || PortHandle == new IntPtr(-1) || data == null)
                return false;
            // prepare for overlapped IO
            Win32.OverlappedIo io = new Win32.OverlappedIo();
            // A manual-reset event is created for each call, so it must be closed on every path
            // after the wait to avoid leaking a handle.
            io.Handle = Win32.Win32API.CreateEvent(IntPtr.Zero, true, false, null);
            // try to read data
            bool success = Win32.Win32API.ReadFileOverlapped(InputHandle, data, n, out nread, ref io) != 0;
            // wait for signal or timeout
            uint err = Win32.Win32API.WaitForSingleObject(io.Handle, UsbAsyncReadTimeout);
            // time out - cancel i/o
            if (err == Win32.Win32API.WAIT_OBJECT_0)
                success = true;
            else
            {
                // A timeout turns the call into a failure even if some bytes were already
                // transferred.
                success = false;
                // Pending I/O is cancelled on timeout so the buffer and overlapped block are no
                // longer in use when this method returns.
                Win32.Win32API.CancelIo(InputHandle);
            }
            // extract
            Win32.Win32API.GetOverlappedResult(InputHandle, ref io, ref nread, false);
            // close
            Win32.Win32API.CloseHandle(io.Handle);
            
            // if failed, bail out
            if (!success || nread == 0)
                return false;
            // otherwise return success
            logbytes(" <Ro ", data, n, nread);
            return true;
        }
        /// <summary>
        /// Cross-platform call to write to the device
        /// </summary>
        public virtual bool Write(uint n, byte[] data)
        {           
            // validate handle
            if (OutputHandle == new IntPtr(-1) || PortHandle == new IntPtr(-1) || data == null)
                return false;
            // check size
            if (data.Length == 0)
                return false;
            // prepare for overlapped IO
            Win32.OverlappedIo io = new Win32.OverlappedIo();
            io.Handle = Win32.Win32API.CreateEvent(IntPtr.Zero, true, false, null);
            // try to  write
            uint nwritten = 0;
            bool success = Win32.Win32API.WriteFileOverlapped(OutputHandle, data, n, out nwritten, ref io) != 0;
            // wait for signal or timeout
            uint err = Win32.Win32API.WaitForSingleObject(io.Handle, UsbAsyncWriteTimeout);
            // time out - cancel i/o
            if (err == Win32.Win32API.WAIT_OBJECT_0)
                success = true;
            else
            {
                // A write that does not finish within UsbAsyncWriteTimeout milliseconds is treated
                // as failed and cancelled.
                success = false;
                Win32.Win32API.CancelIo(OutputHandle);
            }
            // extract
            Win32.Win32API.GetOverlappedResult(OutputHandle, ref io, ref nwritten, false);
            // close
            Win32.Win32API.CloseHandle(io.Handle);
            // if failed, bail out
            if (!success || nwritten == 0)
                return false;
            // otherwise return success
            logbytes(" Wo> ", data, n, nwritten);
            return true;
        }
        /// <summary>
        /// Blocking call to transact data
        /// </summary>
        /// <param name="outdata">Data to output</param>
        /// <param name="noutbytes">Number of bytes to write</param>
        /// <param name="indata">Data to input</param>
        /// <param name="ninexpected">Number of bytes expected in response</param>
        /// <param name="ninbytes">Number of bytes actually received</param>
        /// <returns>True if succeeds</returns>
        public override bool Transaction(byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes)
        {
            ninbytes = 0;
            // validate
            if (PortHandle == new IntPtr(-1) || InputHandle == new IntPtr(-1) || OutputHandle == new IntPtr(-1))
                return false;
            // validate
            if (outdata == null || noutbytes < 1 || indata == null)
                return false;
            // write output
            if (!Write(noutbytes, outdata))
                return false;
            // One byte more than the payload is requested because the reply carries a leading
            // result byte ahead of the data.
            if (!Read(ninexpected + 1, indata, out ninbytes))
                return false;
                // if zero data then return failure
                if (ninbytes < 1)
                    return false;
            // return success
            return true;
        }
        
    }
    /// <summary>
    /// Representation of a CAN message
    /// </summary>
    public class ZanthicCANMessage
    {
        /// <summary>
        /// Total message length in bytes - data plus 7 bytes message header
        /// </summary>
        public byte TotalSize;
        /// <summary>
        /// Control 1 byte 
        /// </summary>
        public byte Control1;
        /// <summary>
        /// Control 2 byte
        /// </summary>
        public byte Control2;
        /// <summary>
        /// CAN message ID word
        /// </summary>
        public uint CANId;
        /// <summary>
        /// Data bytes, fixed to 8. Extract actual lenght from control 1, lowest 4 bits 
        /// </summary>
        public byte[] Data = new byte[8];
    }
    /// <summary>
    /// Specialized USB device class for RENTEVAN Systems EZ-USB firmware-based devices
    /// </summary>
    public class EZUSBDevice: USBDevice
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent device</param>
        public EZUSBDevice(Device parent):
            base(parent)
        {
            // Only the port handle is used by this device type, and it is reset by the base class.
            Reset();
        }
        /// <summary>
        /// Reset the port handle to invalid
        /// </summary>
        public override void Reset()
        {
            base.Reset();
        }
        /// <summary>
        /// Open the device
        /// </summary>
        /// <returns>True if succeeds</returns>
        public override bool Open()
        {
            // close it first
            Close();
            // make sure we got a valid device path
            if (Path == null || Path == "")
                return false;
            // get main handle to channel
            PortHandle = Win32.Win32API.CreateFileA(this.Path, 
                Win32.Win32API.GENERIC_READ | Win32.Win32API.GENERIC_WRITE,
                0, 
                IntPtr.Zero , 
                Win32.Win32API.OPEN_EXISTING,
                0, 
                IntPtr.Zero);
            // check for failure
            if ((int)PortHandle == -1)
            {
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, "Failed to open main USB handle.");
                return false;
            }
            // got it all - return success
            String msg;
            msg = string.Format("Opened EZ-USB path {0}", this.Path);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, msg);
            return true;
        }
        /// <summary>
        /// Close open device
        /// </summary>
        public override void Close()
        {
            if ((int)PortHandle != -1)
                Win32.Win32API.CloseHandle(PortHandle);
            
            // Unlike the pipe-based device, this logs a close note even when no handle was open.
            PortHandle = new IntPtr(-1);
            String msg;
            msg = string.Format("Closed EZ-USB path {0}", this.Path);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, msg);
            base.Close();
        }
        /// <summary>
        /// Blocking call to transact data
        /// </summary>
        /// <param name="outdata">Data to output</param>
        /// <param name="noutbytes">Number of bytes to write</param>
        /// <param name="indata">Data to input</param>
        /// <param name="ninexpected">Number of bytes expected in response</param>
        /// <param name="ninbytes">Number of bytes actually received</param>
        /// <returns>True if succeeds</returns>
        public override bool Transaction(byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes)
        {
            ninbytes = 0;
            // validate
            if (PortHandle == new IntPtr(-1) || outdata == null || indata == null)
                return false;
            // form request
            uint nReq;
            int ok;
            // The four-byte control block is sent alongside each request, and the same block is
            // rebuilt before the read below.
            byte[] req = { 0x00, 0x00, 0x00, 0x01 };
            // write command
            ok = Win32.Win32API.DeviceIoControl(PortHandle, 0x222051, req, 4, outdata, noutbytes, out nReq, IntPtr.Zero);
            // check for success
            if (ok == 0)
                return false;
            logbytes(" WX>", outdata, noutbytes, nReq);
            // look for the response
            nReq = 0;
            req[0] = req[1] = req[2] = 0x00;
            req[3] = 0x01;
            // The response read always asks for a 64-byte buffer, so indata must hold at least 64
            // bytes whatever ninexpected says.
            ok=Win32.Win32API.DeviceIoControl(PortHandle, 0x22204e, req, 4, indata, 64, out nReq, IntPtr.Zero);
            // The received count is stored before the success check, so callers see the reported
            // length even on a failed control call.
            ninbytes = nReq;
            // check for success
            if (ok == 0)
                return false;
            // log returned bytes
            logbytes("<RX ", indata, 64, nReq);
            return true;
        }
        /// <summary>
        /// Blocking transaction call to our type of Zanthic device. 
        /// Validates that the response is valid
        /// </summary>
        /// <param name="outdata">Command output data</param>
        /// <param name="noutbytes">Number of bytes to write</param>
        /// <param name="indata">Data to be read from the device</param>
        /// <param name="ninexpected">Number of extra bytes expected</param>
        /// <param name="ninbytes">Actual number of bytes received</param>
        /// <param name="shortresult">True if we expect a short result code</param>
        /// <returns>Result value</returns>
        protected DeviceResult ZanthicTransaction(byte[] outdata, uint noutbytes, out byte[] indata, uint ninexpected, out uint ninbytes, bool shortresult)
        {
            ninbytes = 0;
            // prepare output
            indata = new byte[64];
            // success flag
            bool success = false;
            // see if we are open
            if (!IsOpen)
                return DeviceResult.NoPort;
            // transact
            if (!Transaction(outdata, noutbytes, indata, ninexpected, out ninbytes))
                return DeviceResult.NoResponse;
            // check data
            if (ninbytes == 0)
                return DeviceResult.NoResponse;
            if (!shortresult)
            {
                // A full response echoes the function code plus one in byte 0 and carries 1 in
                // byte 1; for function 0x04 the first byte must be 0x05.
                if (ninbytes >= 2 && indata[0] == outdata[1] + 1 && indata[1] == 1)
                    success = true;
            }
            else
            {
                // Short results carry only the echoed function code plus one in byte 0, so any
                // following bytes are payload rather than a status flag.
                if (ninbytes >= 1 && indata[0] == outdata[1] + 1)
                    success = true;
            }
            // bad response?
            if (!success)
                return DeviceResult.InvalidResponse;
            else
                return DeviceResult.Success;
        }
        /// <summary>
        /// Format data into byte arrays and return it. Parameters can be byte, ushort, uint, or byte array
        /// </summary>
        /// <param name="dev">Device, should be zero</param>
        /// <param name="fn">Function code</param>
        /// <param name="nbytes">Number of actual data bytes</param>
        /// <param name="data">Variable-length parameter list for data</param>
        /// <returns>64-byte output data, valid up to nbytes</returns>
        protected static byte[] FormatZanthicRequest(byte dev, byte fn, out uint nbytes, params object[] data)
        {
            // Values are packed big-endian after the two header bytes into a fixed 64-byte buffer;
            // ushort 0x1234 becomes 0x12 0x34 and nbytes grows by 2.
            int i, j, k;
            byte[] req = new byte[64];
            // pack header
            req[0] = dev;
            req[1] = fn;
            // assume operation will succeed and deliver header
            nbytes = 2;
            if (data != null)
            {
                j = 2;
                for (i = 0; i < data.Length; i++)
                {
                    // Null entries are skipped without adding bytes, while any unsupported type
                    // makes the whole request null with nbytes of 0.
                    if (data[i] != null)
                    {
                        // byte
                        if (data[i].GetType() == typeof(byte))
                        {
                            req[j++] = (byte)data[i];
                            nbytes += 1;
                        }
                        // byte[]
                        else if (data[i].GetType() == typeof(byte[]))
                        {
                            byte[] b = (byte[])data[i];
                            for (k = 0; k < b.Length; k++)
                            {
                                req[j++] = b[k];
                                nbytes += 1;
                            }
                        }
                        // ushort
                        else if (data[i].GetType() == typeof(ushort))
                        {
                            ushort us = (ushort)data[i];
                            req[j++] = (byte)(us >> 8);
                            req[j++] = (byte)(us & 0xff);
                            nbytes += 2;
                        }
                        // uint
                        else if (data[i].GetType() == typeof(uint))
                        {
                            uint ui = (uint)data[i];
                            req[j++] = (byte)(ui >> 24);
                            req[j++] = (byte)(ui >> 16);
                            req[j++] = (byte)(ui >> 8);
                            req[j++] = (byte)(ui & 0xff);
                            nbytes += 4;
                        }
                        // otherwise fail
                        else
                        {
                            nbytes = 0;
                            return null;                            
                        }
                    }
                }
            }
            return req;
        }
        /// <summary>
        /// Blocking call to reset the Zanthic device
        /// </summary>
        /// <returns>Result value</returns>
        public DeviceResult Zanthic_Reset()
        {
            // Every Zanthic call holds Interlock around its transaction so requests and responses
            // from different threads never interleave on the device.
            logstartmethod();
            // prepare send and receive buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            DeviceResult res;
            // form request
            byte[] req = FormatZanthicRequest(0, 0x04, out noutbytes);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // return and log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to set the CAN bus baud rate
        /// </summary>
        /// <param name="rate">Enumerated rate</param>
        /// <returns>Result value</returns>
        public DeviceResult Zanthic_SetCANBaudRate(CANBaudRate rate)
        {
            logstartmethod(rate);
            // prepare buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            // prepare result
            DeviceResult res;
            // prepare request
            byte[] req = FormatZanthicRequest(0, 0x06, out noutbytes, (byte)rate);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to send a CAN message
        /// </summary>
        public DeviceResult Zanthic_SendCANMessage(uint canid, bool extended, byte msgindex, byte nbytes, byte[] data)
        {
            // prepare buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            // adjust id
            uint lcanid = canid;
            // The top bit of the id word marks an extended frame; standard ids are sent with it
            // clear.
            if(extended)
                lcanid = lcanid | 0x80000000;
                // result value
            DeviceResult res;
            // coerce control byte 0 - is indexed,nbytes
            byte control1 = (byte)(((msgindex << 4) & 0xf0) + (nbytes & 0x0f));
            // log it
            logstartmethod(canid, extended, msgindex, nbytes);
            // form request
            byte[] req = FormatZanthicRequest(0, 0x10, out noutbytes, lcanid, (byte)0x3, control1, data);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to recieve a CAN message
        /// </summary>
        public DeviceResult Zanthic_RecieveCANMessage(uint canid, bool extended, byte msgindex)
        {
            // prepare buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            // adjust id
            uint lcanid = canid;
            if (extended)
                lcanid = lcanid | 0x80000000;
            // result value
            DeviceResult res;
            // coerce control byte 0 - is indexed,nbytes
            byte control1 = (byte)((msgindex << 4) & 0xf0);
            // log it
            logstartmethod(canid, extended, msgindex);
            // form request
            byte[] req = FormatZanthicRequest(0, 0x12, out noutbytes, lcanid, control1);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to get the number of CAN messages held by the Zanthic device
        /// </summary>
        /// <returns>Result value</returns>
        public DeviceResult Zanthic_GetNumberCANMessages(out ushort n)
        {
            // prepare n
            n = 0;
            // log it
            logstartmethod();
            // prepare send and receive buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            DeviceResult res;
            // form request
            byte[] req = FormatZanthicRequest(0, 28, out noutbytes);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 2, out ninbytes, true);
            // release interlock
            Interlock.ReleaseMutex();
            // parse output value if successful
            if (res == DeviceResult.Success)
                n = (ushort)((indata[1] << 8) + indata[2]);
            // return and log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to clear the recieve buffer of the Zanthic device
        /// </summary>
        /// <returns>Result value</returns>
        public DeviceResult Zanthic_ClearRecieveBuffer()
        {
            // log it
            logstartmethod();
            // prepare send and receive buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            DeviceResult res;
            // form request
            byte[] req = FormatZanthicRequest(0, 30, out noutbytes);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, true);
            // release interlock
            Interlock.ReleaseMutex();
            // return and log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Blocking call to  get CAN messages from the device
        /// </summary>
        /// <returns>Result value</returns>
        public DeviceResult Zanthic_GetCANMessages(LinkedList<ZanthicCANMessage> messages)
        {
            // fail if no list was given
            if (messages == null)
                return DeviceResult.ParametersInvalid;
            // clear list
            messages.Clear();
            // log it
            logstartmethod();
            // prepare send and receive buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            DeviceResult res;
            // form requestZ
            byte[] req = FormatZanthicRequest(0, 20, out noutbytes);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 64, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // check for success
            if (res == DeviceResult.Success)
            {
                // parse messages
                int i, n; // loop variables
                // The data length comes from the low four bits of Control1 and is capped at 8 so
                // the copy stays inside the fixed Data array.
                byte j, ndata; // loop variables
                // get number of messages
                int mloc = 2;
                // The reply starts with the echoed function code and status byte, so the message
                // count sits at offset 2 and records follow from offset 3.
                n = indata[mloc++];
                for (i = 0; i < n; i++)
                {
                    // make new message
                    ZanthicCANMessage msg = new ZanthicCANMessage();
                    // attach it to the output list
                    messages.AddLast(msg);
                    // parse pieces
                    msg.TotalSize = indata[mloc++];
                    // Each record is a size byte, two control bytes, a four-byte big-endian id,
                    // then up to eight data bytes, so a full record takes 15 bytes.
                    msg.Control1 = indata[mloc++];
                    msg.Control2 = indata[mloc++];
                    // parse CAN id word
                    msg.CANId = 0;
                    // The id is assembled most significant byte first; bytes 0x80 0x00 0x01 0x23
                    // give 0x80000123, which keeps the extended-frame flag in the top bit.
                    msg.CANId |= indata[mloc++];
                    msg.CANId <<= 8;
                    msg.CANId |= indata[mloc++];
                    msg.CANId <<= 8;
                    msg.CANId |= indata[mloc++];
                    msg.CANId <<= 8;
                    msg.CANId |= indata[mloc++];
                    // extract number of bytes
                    ndata = (byte)(msg.Control1 & 0x0f);
                    // coerce
                    if (ndata > 8)
                        ndata = 8;
                    // extract data
                    for (j = 0; j < ndata; j++)
                        msg.Data[j] = indata[mloc++];
                }
            }
            // return and log result
            logdeviceresult(res);
            return res;
        }
        /// <summary>
        /// Function 11 with subfunction 0 and a fixed three-byte key switches the adapter to the
        /// RENTEVAN protocol.
        /// </summary>
        public DeviceResult Zanthic_SwitchToRENTEVAN()
        {
            // log it
            logstartmethod();
            // prepare send and receive buffers
            byte[] indata;
            uint ninbytes, noutbytes;
            DeviceResult res;
            // form request - subfn zero for rentevan protocol, qlock 'key'  
            byte[] req = FormatZanthicRequest(0, 11, out noutbytes, (byte)0, (byte)0x2a, (byte)0x4d, (byte)0x21);
            // lock interlock
            Interlock.WaitOne();
            // perform transaction
            res = ZanthicTransaction(req, noutbytes, out indata, 0, out ninbytes, false);
            // release interlock
            Interlock.ReleaseMutex();
            // return and log result
            logdeviceresult(res);
            return res;
        }
    }
}
