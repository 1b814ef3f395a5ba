/*
 * Implements the serial-port ECU backend: erasing, loading and sending data, sending code, running
 * commands, realtime polling, identification, security codes and an engine-speed check. Most
 * transactions follow one path. The primary device is cast to SerialECUDevice and opened, at
 * DefaultECUSpeed for transfers. An optional memory-status poll and security code come next, then
 * an optional baud change to the transfer speed, the transfer itself, and finally Close and result
 * logging. The public fields hold the configuration that all these methods read, and Reset
 * restores them. Progress from every operation goes out through OnProgress.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using EldaRix;
using EldaRix.Data;
using EldaRix.IO;
using EldaRix.IO.Serial;
using EldaRix.TextFile.IntelHex;


namespace EldaRix.IO.Serial
{
    /// <summary>
    /// Serial Port ECU System class: Implements methods common to all Serial port ECU backends.
    /// </summary>
    public class SerialECUSystem : ECUSystem
    {

        /// <summary>
        /// Read only by IsEngineRunning: when set and the engine-speed address is even, the second
        /// byte of its two-byte realtime read comes from UpperLatchByte instead of the next
        /// address.
        /// </summary>
        public bool UseLatchByte;
        /// <summary>
        /// Address substituted as the second realtime address in IsEngineRunning when UseLatchByte
        /// applies; Reset sets it to 0x23.
        /// </summary>
        public byte UpperLatchByte;
        /// <summary>
        /// When true, realtime reads first select a page with SetRealtimePage using the high byte
        /// of the address; realtime skips resending an unchanged page, while IsEngineRunning sends
        /// it on each call.
        /// </summary>
        public bool MultiPageRealtime;

        /// <summary>
        /// Gates checkmemorystatus: when false that method returns Success without touching the
        /// port, so loaddata, senddata, sendcode and managesendblock skip the memory poll entirely.
        /// </summary>
        public bool UseMemoryCheck;
        /// <summary>
        /// Page and offset are passed unchanged to CheckMemoryStatus on each poll.
        /// </summary>
        public byte MemoryCheckPage;
        public byte MemoryCheckOffset;
        /// <summary>
        /// Milliseconds allowed for the memory poll before a transfer starts; MemoryProgramTimeout
        /// is the window used after a data download is terminated, 8000 against 2000 by default.
        /// </summary>
        public uint MemoryCheckTimeout;
        public uint MemoryProgramTimeout;
        /// <summary>
        /// Signed offset added to each load block's segment in loadblock; the adjusted value
        /// decides between a short and a long upload request.
        /// </summary>
        public short SegmentAdjustment;
        /// <summary>
        /// When false, requests carry 0xFFFF in place of PINCode.
        /// </summary>
        public bool UsePINCode;
        public ushort PINCode;
        /// <summary>
        /// Baud rates for loads and data sends when no speed limit applies; getloaddataspeed and
        /// getsenddataspeed choose between these and the limit fields.
        /// </summary>
        public uint LoadTransferSpeed;
        public uint SendTransferSpeed;
        /// <summary>
        /// Baud rate each transaction opens at; a transfer speed equal to it makes
        /// changespeedfromdefault send nothing.
        /// </summary>
        public uint DefaultECUSpeed;
        /// <summary>
        /// Data bytes per Intel hex line in sendblock, which also sizes its line buffer from this
        /// value.
        /// </summary>
        public byte SendBytesPerLine;
        /// <summary>
        /// When true, senddata issues one download request before the first block and one
        /// terminator after the last, instead of a request and terminator around each block.
        /// </summary>
        public bool CompoundDownloads;
        /// <summary>
        /// Milliseconds managesendblock sleeps after a terminator is confirmed, before any memory
        /// poll.
        /// </summary>
        public uint SendDataDropBackTime;
        /// <summary>
        /// When true, the post-terminate memory poll for the last block raises SendData progress
        /// events; otherwise that poll runs without progress.
        /// </summary>
        public bool WatchTerminateData;
        /// <summary>
        /// Selects between the transfer speeds and the lower limit values: NoLimit ignores the
        /// limits, Always applies them, OnlyWithEngineSpeed applies them while IsEngineRunning
        /// returns true.
        /// </summary>
        public SerialSpeedLimitMode SpeedLimitMode;
        public uint LoadTransferLimit;
        public uint SendTransferLimit;

        /// <summary>
        /// Baud rate for sendcode, returned unchanged by getsendcodespeed whatever SpeedLimitMode
        /// is.
        /// </summary>
        public uint CodeTransferSpeed;
        /// <summary>
        /// Milliseconds erasecode waits for the completion character before reporting TimeOut.
        /// </summary>
        public uint CodeEraseTimeout;
        /// <summary>
        /// Selects the code protocol: in legacy mode an erase completes on 'E' and sendcode writes
        /// lines without waiting; otherwise an erase completes on '0' and each line and segment
        /// record waits for a reply byte.
        /// </summary>
        public bool LegacyCodeTransfer;
        /// <summary>
        /// Passed with LegacyCodeTransfer to StartErasingCode.
        /// </summary>
        public bool CodeBlockErase;
        public bool SecureEraseCode;
        /// <summary>
        /// Upper bound on data bytes per Intel hex line in sendcode; lines can be shorter at the
        /// end of a block or at a 64 KB boundary.
        /// </summary>
        public byte SendCodeBytesPerLine;

        /// <summary>
        /// Milliseconds erasedata waits for the 'S' completion character.
        /// </summary>
        public uint DataEraseTimeout;

        /// <summary>
        /// Runs Reset so a new instance starts with the same defaults as one that has been reset.
        /// </summary>
        public SerialECUSystem()
        {
            Reset();
        }

        /// <summary>
        /// Restores the serial settings after the base-class reset. Timeouts are in milliseconds
        /// and speeds in baud: with these defaults a data send runs at 19200, or at 4800 when
        /// SpeedLimitMode applies the limit, and code transfers run at 57600.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            UseLatchByte = true;
            UpperLatchByte = 0x23;
            MultiPageRealtime = true;

            UseMemoryCheck = false;
            MemoryCheckPage = 0x00;
            MemoryCheckOffset = 0x00;
            MemoryCheckTimeout = 2000; // default 2 seconds.
            MemoryProgramTimeout = 8000; // default 8 seconds.

            UsePINCode = false;
            // 0xFFFF is also the value requests send when UsePINCode is false, so the default PIN
            // matches the no-PIN value.
            PINCode = 0xFFFF;

            LoadTransferSpeed = 19200;
            SendTransferSpeed = 19200;

            CompoundDownloads = false;
            SendDataDropBackTime = 1250; // Bit over a second.
            WatchTerminateData = false;

            SpeedLimitMode = SerialSpeedLimitMode.NoLimit;
            LoadTransferLimit = 19200;
            SendTransferLimit = 4800;
            DefaultECUSpeed = 4800;

            CodeTransferSpeed = 57600;
            CodeEraseTimeout = 8000;
            LegacyCodeTransfer = false;
            CodeBlockErase = false;
            SecureEraseCode = false;

            SendBytesPerLine = 32;
            SendCodeBytesPerLine = 16;
            SegmentAdjustment = 0;

            DataEraseTimeout = 8000;
        }

        #region progress events
        /// <summary>
        /// Forwards a device's progress straight to this system's progress event, dropping the
        /// device argument.
        /// </summary>
        protected void ecu_NewProgress(Device dev, TransactionType type, TransactionStage stage, double total, double current)
        {
            // pass progress events directly to our own Progress event. No need to process them for double counting!
            OnProgress(type, stage, total, current);
        }
        #endregion

        /// <summary>
        /// Erases the ECU code area. The port opens at DefaultECUSpeed and the ECU may be unlocked
        /// first; the erase is then started and the reply polled one byte at a time. A failed
        /// unlock is only logged, so the erase is still attempted and the ECU's reply decides the
        /// result. The outcome is NoDevice, NoPort, the mapped start result, BadResponse, TimeOut
        /// or Success.
        /// </summary>
        protected override SystemResult erasecode()
        {
            // NoSupport is overwritten on each path below before it is logged and returned.
            SystemResult result = SystemResult.NoSupport;
            logstartmethod(EraseCodeCPUMask);

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;
            if (dev == null)
            {
                result = SystemResult.NoDevice;
            }
            // set the ECU baud rate to default speed...
            else if (!dev.Open((int)DefaultECUSpeed))
            {
                result = SystemResult.NoPort;
            }
            else
            {
                // do security check...
                if (UseSecurityCode)
                {
                    DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                    if (devresult != DeviceResult.Success)
                    {
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devresult.ToString()));
                    }
                }

                // start erasing code...
                DeviceResult eresult = dev.StartErasingCode(CodeBlockErase, LegacyCodeTransfer);
                // A start failure returns through commonerror with the open device, skipping both
                // the poll and the Close further down.
                result = SystemResultFromDeviceResult(eresult);
                if (result != SystemResult.Success)
                {
                    return commonerror(result, out result, dev, "Failed to start erase with result: " + eresult.ToString());
                }

                // we now need to poll for the return of either the E (legacy download) or 0 (new robust download).
                OnProgress(TransactionType.EraseCode, TransactionStage.ErasingCode, CodeEraseTimeout, 0);
                // Polls every 10 ms until a byte arrives or CodeEraseTimeout milliseconds pass.
                // Progress reports elapsed milliseconds against the timeout: with the default
                // 8000, a reply after 2 s shows 2000 of 8000. The first byte read settles the
                // outcome.
                DateTime start = DateTime.Now;
                TimeSpan elapsed = DateTime.Now - start;
                byte data;
                bool found = false;
                while (elapsed.TotalMilliseconds <= CodeEraseTimeout)
                {
                    if (dev.Read(out data))
                    {
                        // The char literal cast to byte gives its ASCII code, compared with the
                        // raw byte; any other byte aborts with BadResponse rather than being
                        // skipped.
                        if (data == (byte)(LegacyCodeTransfer ? 'E' : '0'))
                        {
                            // its there.
                            found = true;
                            result = SystemResult.Success;
                            break; // while.
                        }
                        else
                        {
                            string mess = string.Format("Invalid character recieved during code erase. Data = {0:X02}h", data);
                            return commonerror(SystemResult.BadResponse, out result, dev, mess);
                        }
                    }

                    System.Threading.Thread.Sleep(10);
                    elapsed = DateTime.Now - start;
                    OnProgress(TransactionType.EraseCode, TransactionStage.ErasingCode, CodeEraseTimeout, elapsed.TotalMilliseconds);
                }

                // Reached only when the loop ran out of time; the device is still closed below.
                if (!found)
                {
                    result = SystemResult.TimeOut;
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Erase timed out.");
                }

                dev.Close();
            }

            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Follows the same sequence as erasecode, but starts a data erase, which takes no options,
        /// and waits up to DataEraseTimeout for 'S'.
        /// </summary>
        protected override SystemResult erasedata()
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod(EraseCodeCPUMask); ;

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;
            if (dev == null)
            {
                result = SystemResult.NoDevice;
            }
            // set the ECU baud rate to default speed...
            else if (!dev.Open((int)DefaultECUSpeed))
            {
                result = SystemResult.NoPort;
            }
            else
            {
                // do security check...
                if (UseSecurityCode)
                {
                    DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                    if (devresult != DeviceResult.Success)
                    {
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devresult.ToString()));
                    }
                }

                // start erasing data...
                DeviceResult eresult = dev.StartErasingData();
                // A start failure returns through commonerror with the open device, bypassing the
                // poll and Close.
                result = SystemResultFromDeviceResult(eresult);
                if (result != SystemResult.Success)
                {
                    return commonerror(result, out result, dev, "Failed to start erase with result: " + eresult.ToString());
                }

                // we now need to poll for the return of the S (erase complete) character.
                OnProgress(TransactionType.EraseData, TransactionStage.ErasingData, DataEraseTimeout, 0);
                DateTime start = DateTime.Now;
                TimeSpan elapsed = DateTime.Now - start;
                byte data;
                bool found = false;
                while (elapsed.TotalMilliseconds <= DataEraseTimeout)
                {
                    if (dev.Read(out data))
                    {
                        if (data == (byte)'S')
                        {
                            // its there.
                            found = true;
                            result = SystemResult.Success;
                            break; // while.
                        }
                        else
                        {
                            string mess = string.Format("Invalid character recieved during data erase. Data = {0:X02}h", data);
                            return commonerror(SystemResult.BadResponse, out result, dev, mess);
                        }
                    }

                    // The 10 ms sleep sets the poll rate, so the default 8000 ms window allows
                    // roughly 800 read attempts.
                    System.Threading.Thread.Sleep(10);
                    elapsed = DateTime.Now - start;
                    OnProgress(TransactionType.EraseData, TransactionStage.ErasingData, DataEraseTimeout, elapsed.TotalMilliseconds);
                }

                if (!found)
                {
                    result = SystemResult.TimeOut;
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Erase timed out.");
                }

                dev.Close();
            }

            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Reads each range in LoadDataList from the ECU. The job size is summed first, so progress
        /// runs from 0 to that total across all blocks. Then the port opens at DefaultECUSpeed,
        /// memory status is checked and the ECU is optionally unlocked. Finally the baud rate is
        /// raised to the load speed and the blocks are fetched in list order.
        /// </summary>
        protected override SystemResult loaddata()
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            // For ranges of 256 and 128 bytes the total is 384; an empty list, or ranges that are
            // all empty, gives 0 and the call stops before the port is touched.
            uint totaljobbytes = 0;
            LinkedListNode<AddressRange> node = LoadDataList.First;
            while (node != null)
            {
                totaljobbytes += (uint)(node.Value.Length);
                node = node.Next;
            }

            if (totaljobbytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No bytes to load?");
            }

            string mess = string.Format("Total number of bytes to load: {0} in {1} maps", totaljobbytes, LoadDataList.Count);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open((int)DefaultECUSpeed))
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            // check that memory status is valid on ECU...
            result = checkmemorystatus(dev, MemoryCheckTimeout, TransactionType.None);
            // TransactionType.None keeps this pre-check from raising progress events, so the
            // progress bar starts with the transfer itself.
            if (result != SystemResult.Success)
            {
                return commonerror(result, out result, dev, "Memory check failed.");
            }

            // do security check...
            if (UseSecurityCode)
            {
                DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                if (devresult != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devresult.ToString()));
                }
            }

            // start downloading...
            result = changespeedfromdefault(dev, getloaddataspeed(dev));
            // The baud change comes after the memory check and unlock, which run at
            // DefaultECUSpeed; it sends nothing when the chosen load speed equals that default.
            if (result != SystemResult.Success)
            {
                return commonerror(result, out result, dev, "Failed to change ECU baud rate.");
            }

            uint currentjobbytes = 0;

            OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totaljobbytes, currentjobbytes);

            // Each block's result is OR-ed in and a failing block does not stop the loop, so every
            // block is attempted and flags raised by any of them reach the returned value.
            result = SystemResult.Success;
            node = LoadDataList.First;
            while (node != null)
            {
                result |= loadblock(dev, node.Value, totaljobbytes, ref currentjobbytes);

                node = node.Next;
            }

            dev.Close();

            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Picks the load baud rate: Always forces LoadTransferLimit, OnlyWithEngineSpeed uses it
        /// only while IsEngineRunning returns true, and other modes use LoadTransferSpeed.
        /// IsEngineRunning may perform its own realtime read on the port that is already open.
        /// </summary>
        protected uint getloaddataspeed(SerialECUDevice dev)
        {
            switch (SpeedLimitMode)
            {
                case SerialSpeedLimitMode.Always:
                    return LoadTransferLimit;
                case SerialSpeedLimitMode.OnlyWithEngineSpeed:
                    if (IsEngineRunning()) return LoadTransferLimit;
                    else return LoadTransferSpeed;
                default:
                    return LoadTransferSpeed;
            }
        }
        /// <summary>
        /// Same choice for data sends: with the defaults, Always yields 4800 and NoLimit yields
        /// 19200.
        /// </summary>
        protected uint getsenddataspeed(SerialECUDevice dev)
        {
            switch (SpeedLimitMode)
            {
                case SerialSpeedLimitMode.Always:
                    return SendTransferLimit;
                case SerialSpeedLimitMode.OnlyWithEngineSpeed:
                    if (IsEngineRunning()) return SendTransferLimit;
                    else return SendTransferSpeed;
                default:
                    return SendTransferSpeed;
            }
        }

        /// <summary>
        /// Code transfers ignore SpeedLimitMode and use CodeTransferSpeed directly.
        /// </summary>
        protected uint getsendcodespeed(SerialECUDevice dev)
        {
            return CodeTransferSpeed;
        }

        /// <summary>
        /// Asks the ECU to switch baud rate unless the target already equals DefaultECUSpeed, so it
        /// expects the link to be at the default. For example, default 4800 and speed 19200 logs
        /// the change and calls SetECUBaudRate(19200); a speed of 4800 returns Success with nothing
        /// sent.
        /// </summary>
        public SystemResult changespeedfromdefault(SerialECUDevice dev, uint speed)
        {
            if (speed == DefaultECUSpeed)
            {
                return SystemResult.Success;
            }

            string mess = string.Format("Changing baud to = {0}", speed);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);
            DeviceResult result = dev.SetECUBaudRate((int)speed);
            if (result == DeviceResult.Success)
            {
                return SystemResult.Success;
            }

            // A failed switch returns the device result mapped to a system result.
            return SystemResultFromDeviceResult(result);
        }

        // type can be loaddata, senddata or none.
        protected SystemResult checkmemorystatus(SerialECUDevice dev, uint timeout, TransactionType type)
        {
            // Polls memory status until the ECU is idle, within timeout milliseconds. A failed
            // query returns the mapped device result, and a missing Valid bit returns
            // MemoryAccessFail. A CodeFlash bit returns DefaultedData, and a status with neither
            // busy bit returns Success. A status still busy when time runs out returns
            // MemoryAccessFail.
            if (!UseMemoryCheck)
            {
                return SystemResult.Success;
            }

            // Progress is raised only for a named transaction type, so pre-transfer checks stay
            // silent while a post-terminate check can be watched.
            if (type != TransactionType.None)
            {
                OnProgress(type, TransactionStage.CheckingMemoryStatus, timeout, 0);
            }

            DeviceResult result;

            MemoryStatus status;
            DateTime start = DateTime.Now;
            TimeSpan elapsed = DateTime.Now - start;
            // Busy statuses sleep 10 ms and query again, so a 2000 ms timeout allows roughly 200
            // polls plus query time. elapsed is refreshed only in the busy branch because each
            // other branch returns.
            while (elapsed.TotalMilliseconds <= timeout)
            {
                result = dev.CheckMemoryStatus(MemoryCheckPage, MemoryCheckOffset, out status);
                // A failed query returns the device result as mapped. A successful query that
                // lacks the Valid bit returns MemoryAccessFail.
                if (result != DeviceResult.Success)
                {
                    return SystemResultFromDeviceResult(result);
                }
                if ((status & MemoryStatus.Valid) != MemoryStatus.Valid)
                {
                    return SystemResult.MemoryAccessFail;
                }

                // CodeFlash is tested before the busy bits, so that status returns DefaultedData
                // even while a write or erase is in progress.
                if ((status & MemoryStatus.CodeFlash) == MemoryStatus.CodeFlash)
                {
                    return SystemResult.DefaultedData;
                }

                if (((status & MemoryStatus.WriteBusy) == MemoryStatus.WriteBusy) || ((status & MemoryStatus.EraseBusy) == MemoryStatus.EraseBusy))
                {
                    System.Threading.Thread.Sleep(10);
                    elapsed = DateTime.Now - start;
                }
                else
                {
                    if (type != TransactionType.None)
                    {
                        // Reporting the full timeout as current fills the progress bar when the
                        // ECU goes idle early.
                        OnProgress(type, TransactionStage.CheckingMemoryStatus, timeout, timeout);
                    }
                    return SystemResult.Success;
                }

                if (type != TransactionType.None)
                {
                    OnProgress(type, TransactionStage.CheckingMemoryStatus, timeout, elapsed.TotalMilliseconds);
                }
            }

            return SystemResult.MemoryAccessFail;
        }

        /// <summary>
        /// Uploads one range: requests it from the ECU, then reads Intel hex lines into the range
        /// until a terminator line arrives. It returns early for a failed request, a lost port,
        /// invalid parameters, a timeout, or a 'P', 'L' or 'M' reply; other faults are OR-ed into
        /// the result while reading continues. currentbytes grows per received byte, so progress
        /// carries across blocks.
        /// </summary>
        protected SystemResult loadblock(SerialECUDevice dev, AddressRange block, uint totalbytes, ref uint currentbytes)
        {
            DeviceResult devresult;

            if (block == null)
            {
                return SystemResult.InvalidParameters;
            }

            uint blocklength = (uint)(block.Length);
            if (blocklength == 0)
            {
                return SystemResult.InvalidParameters;
            }


            string mess = string.Format("Loading block {0:X04}-{1:X04}",block.GetStartAddress(),block.GetEndAddress());
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);

            ushort segment = block.GetSegment();
            // The add is done as signed 16-bit and cast back: adjustment -1 turns segment 1 into 0
            // and a short request, while segment 0 with -1 wraps to 0xFFFF.
            segment = (ushort)((short)segment + SegmentAdjustment);

            // Segment 0 uses a 16-bit request; otherwise the segment becomes the upper 16 bits, so
            // segment 2 with range 0x1000 to 0x10FF requests 0x00021000 to 0x000210FF.
            if (segment == 0)
            {
                devresult = dev.SendShortUploadRequest(block.GetStartAddress(), block.GetEndAddress(), UsePINCode ? PINCode : (ushort)0xFFFF);
            }
            else
            {
                uint start = ((uint)segment << 16) + block.GetStartAddress();
                uint end = ((uint)segment << 16) + block.GetEndAddress();
                devresult = dev.SendLongUploadRequest(start, end, UsePINCode ? PINCode : (ushort)0xFFFF);
            }

            if (devresult != DeviceResult.Success)
            {
                return SystemResultFromDeviceResult(devresult);
            }

            // if we get this far, we need to busy wait on incoming data until we see a terminator.

            bool flag = false;
            // Expected address of the next data line; it starts at the block start and advances by
            // each line's length.
            ushort end_address = block.GetStartAddress(); // for detecting missing blocks.

            SystemResult result = SystemResult.Success;

            OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalbytes, currentbytes);

            IntelHexLineType type;
            byte lengthread;
            ushort address;
            // The 50-byte buffer and the 50 passed as its limit must stay equal, since the device
            // fills this buffer with each line's data.
            byte[] data = new byte[50];
            IntelHexReadResult preturn;
            byte last;

            do
            {
                // check return values on a retry basis. These inner loops favour incoming valid data over
                // a missing terminator. We always get the terminator for success.

                preturn = dev.ReadIntelHexLine(out type, out lengthread, out address, data, 50, out last, 750,500);

                if (preturn == IntelHexReadResult.Complete)
                {
                    // if type == terminator then we are done.
                    // if type == normal then just use the data.

                    if ((type == IntelHexLineType.Data)&&(lengthread >= 1))
                    {
                        // Data lines of zero length are skipped; each line is stored at its own
                        // address even when a gap precedes it.
                        block.SetDataAtAddress(address, lengthread, data);

                        // check for missing blocks...
                        if (end_address != address)
                        {
                            // For example, with a block starting at 0x1000, a 16-byte line there
                            // sets the expectation to 0x1010. A next line at 0x1020 logs 0x1010 to
                            // 0x101F as missing, flags MissingData and resynchronises to 0x1020
                            // before adding its length.
                            mess = string.Format("Missing block from {0:X04} to {1:X04}", end_address, address-1);

                            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, mess);
                            result |= SystemResult.MissingData;
                            end_address = address;
                        }

                        // The compound add on the ushort wraps past 0xFFFF, matching the 16-bit
                        // line addresses.
                        end_address += lengthread;
                        currentbytes += lengthread;

                        OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalbytes, currentbytes);

                    }

                    // The terminator is the only thing that ends the loop; flags on the same read
                    // are still OR-ed in below before the loop exits.
                    if (type == IntelHexLineType.Terminator)
                    {
                        // we are done....
                        flag = true;

                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, "End of block.");
                    }
                }
                else if (preturn == IntelHexReadResult.NoStream)
                {
                    // A lost stream, bad parameters or a timeout end the block at once, discarding
                    // any flags gathered so far.
                    return SystemResult.NoPort;
                }
                else if (preturn == IntelHexReadResult.ParametersInvalid)
                {
                    return SystemResult.InvalidParameters;
                }
                else if((preturn & IntelHexReadResult.TimeOut) == IntelHexReadResult.TimeOut)
                {
                    // TimeOut is tested as a flag, so a read that timed out along with other flags
                    // still ends the block here.
                    return SystemResult.TimeOut;
                }
                else if ((preturn & IntelHexReadResult.IllegalCharacter) == IntelHexReadResult.IllegalCharacter)
                {
                    // The ECU answers the request with a single letter instead of hex data when it
                    // refuses: 'P' maps to PINCoded, 'L' to SecurityLocked and 'M' to
                    // MemoryAccessFail.
                    if (last == (byte)'P')
                    {
                        // user of library must intercept this, as they must call a different
                        // method to send the pin code and continue.
                        return SystemResult.PINCoded;
                    }
                    else if (last == (byte)'L')
                    {
                        return SystemResult.SecurityLocked;
                    }
                    else if (last == (byte)'M')
                    {
                        return SystemResult.MemoryAccessFail;
                    }
                    else
                    {
                        // Any other stray character is logged and flagged as BadResponse, and
                        // reading continues in search of a terminator.
                        mess = string.Format("Illegal character during load {0:X02}h '{1}'", last, (char)last);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, mess);
                        result |= SystemResult.BadResponse;
                    }
                }
                // Checksum, not-started and over-limit flags accumulate without stopping the read,
                // so a block can finish with data stored and these flags set.
                if ((preturn & IntelHexReadResult.CheckSumFail) == IntelHexReadResult.CheckSumFail)
                {
                    result |= SystemResult.CheckSumFail;
                }

                if ((preturn & IntelHexReadResult.NotStarted) == IntelHexReadResult.NotStarted)
                {
                    result |= SystemResult.BadResponse;
                }
                if ((preturn & IntelHexReadResult.OverLimit) == IntelHexReadResult.OverLimit)
                {
                    result |= SystemResult.BadResponse;
                }
            } while (!flag);

            if (!flag && (result == SystemResult.Success))
            {
                result = SystemResult.Ignored; // flags its timed out or screwed. No end blocks, but some data...
            }

            return result;
        }

        #region IDownload Members

        /// <summary>
        /// Sends one range within a data download. Setup optionally precedes it: the speed change
        /// and the download request. Termination optionally follows: the terminator line, the
        /// drop-back delay and the optional memory poll. senddata chooses setup and terminate per
        /// block from CompoundDownloads. A failing step returns its result at once.
        /// </summary>
        public SystemResult managesendblock(SerialECUDevice dev, AddressRange block, uint totalbytes, ref uint currentbytes, bool setup, bool terminate, bool lastblock)
        {
            SystemResult result = SystemResult.Success;

            if (setup) // change speed and request download.
            {
                result = changespeedfromdefault(dev, getsenddataspeed(dev));
                if (result != SystemResult.Success)
                {
                    return result;
                }
                // The PIN is sent only when UsePINCode is set; otherwise the request carries
                // 0xFFFF.
                DeviceResult devresult = dev.SendDownloadRequest(UsePINCode ? PINCode : (ushort)0xFFFF);

                if (devresult != DeviceResult.Success)
                {
                    string mess = string.Format("Download request failed with result: {0}", devresult.ToString());
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, mess);
                    return SystemResultFromDeviceResult(devresult);
                }
            }

            // write all the data to the SIO port...
            result = sendblock(dev, block, totalbytes, ref currentbytes);

            // The terminator is written only after a clean block; a failed sendblock result is
            // returned without terminating the download.
            if (result == SystemResult.Success)
            {
                // do terminate
                if (terminate)
                {
                    result = terminatedatadownload(dev);
                    if (result != SystemResult.Success)
                    {
                        return result;
                    }

                    // drop baud back and wait for FLASH/EEPROM update.
                    System.Threading.Thread.Sleep((int)SendDataDropBackTime);


                    // The host side of the port is set back to DefaultECUSpeed before polling, and
                    // the poll uses MemoryProgramTimeout. Progress appears only for the last block
                    // when WatchTerminateData is set; & between the two bools acts as a logical
                    // and and binds tighter than ?:.
                    if (UseMemoryCheck)
                    {
                        dev.BaudRate = (int)DefaultECUSpeed;
                        result = checkmemorystatus(dev, MemoryProgramTimeout, lastblock & WatchTerminateData ? TransactionType.SendData : TransactionType.None);
                        if (result != SystemResult.Success)
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one range as Intel hex data lines of up to SendBytesPerLine bytes. Before each
        /// line it checks for a byte from the ECU, and any byte received aborts the block with a
        /// result mapped from that character. ECU addresses advance from the range start, and
        /// progress counts bytes written.
        /// </summary>
        protected SystemResult sendblock(SerialECUDevice dev, AddressRange block, uint totalbytes, ref uint currentbytes)
        {
            if (block == null)
            {
                return SystemResult.InvalidParameters;
            }

            uint blocklength = (uint)(block.Length);
            if (blocklength == 0)
            {
                return SystemResult.InvalidParameters;
            }

            string mess = string.Format("Sending block {0:X04}h-{1:X04}h", block.GetStartAddress(), block.GetEndAddress());
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);

            // For example, a 100-byte block with 32 bytes per line gives 3 full chunks and 4 left
            // over, so chunkcount becomes 4 and the last line carries 4 bytes; an exact multiple
            // leaves leftover at 0.
            uint chunkcount = blocklength / SendBytesPerLine;
            uint leftover = blocklength - (chunkcount * SendBytesPerLine);
            if (leftover > 0) chunkcount++;

            byte[] senddata = new byte[SendBytesPerLine];
            ushort actualsent;
            ushort baseaddress = 0;
            ushort start = block.GetStartAddress();

            SystemResult result = SystemResult.Success;
            OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalbytes, currentbytes);

            for (uint l = 0; l < chunkcount; l++)
            {

                // Every line is full size except the last, which carries the remainder when one
                // exists.
                if ((leftover == 0) || (l < (chunkcount - 1)))
                {
                    actualsent = SendBytesPerLine;
                }
                else
                {
                    actualsent = (ushort)leftover;
                }

                byte returncode;
                // A pending byte means the ECU stopped the transfer: 'C', 'P', 'L', 'M' and 'F'
                // map to their results, and anything else is logged as BadResponse. The break
                // after the switch leaves the for loop, so no further lines are written.
                if (dev.Read(out returncode))
                {
                    // we have data appearing...
                    
                    switch ((char)returncode)
                    {
                        case 'C':
                            result = SystemResult.CheckSumFail;
                            break;
                        case 'P':
                            result = SystemResult.PINCoded;
                            break;
                        case 'L':
                            result = SystemResult.SecurityLocked;
                            break;
                        case 'M':
                            result = SystemResult.MemoryAccessFail;
                            break;
                        case 'F':
                            result = SystemResult.WriteFail;
                            break;
                        default:
                            result = SystemResult.BadResponse;
                            mess = string.Format("Illegal character recieved during download: {0:X02} '{1}'", returncode, (char)returncode);
                            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, mess);
                            break;

                    }
                    break; // for.
                }

                // The index into the block starts at 0, while start carries the ECU address; both
                // advance by the same amount per line.
                block.GetDataAtIndex(baseaddress, actualsent, senddata);

                dev.WriteIntelHexData(start, actualsent, senddata);

                baseaddress += actualsent;
                // start is a ushort, so a range running past 0xFFFF wraps to 0 in the addresses
                // written.
                start += actualsent;
                currentbytes += actualsent;

                OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalbytes, currentbytes);
            }

            mess = string.Format("Leaving block download with result: {0}", result.ToString());
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);
            return result;
        }



        /// <summary>
        /// Writes the terminator line and waits up to 1000 ms for one reply byte. 'E' confirms the
        /// download; 'C', 'P', 'L', 'M' and 'F' map to failure results and are logged; any other
        /// byte is BadResponse; no byte at all is TimeOut.
        /// </summary>
        public SystemResult terminatedatadownload(SerialECUDevice dev )
        {
            SystemResult result;

            byte[] data = new byte[1];

            result = SystemResult.Success;

            // write the terminator line then wait for the confirm character...

            dev.WriteIntelHexTerminator();

            int count = 0;
            // count reports how many bytes arrived; zero means the wait expired with no reply.
            dev.ReadWithTimeout(1, data, out count, 1000, 0);
            if (count == 0)

            {
                result |= SystemResult.TimeOut;
            }
            else
            {

                switch ((char)data[0])
                {
                    case 'E':
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, "Download confirmed.");
                        break;
                    case 'C':
                        result |= SystemResult.CheckSumFail;
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Checksum failure.");
                        break;
                    case 'P':
                        result |= SystemResult.PINCoded;
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "PIN coded.");
                        break;
                    case 'L':
                        result |= SystemResult.SecurityLocked;
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Security locked.");
                        break;
                    case 'M':
                        result |= SystemResult.MemoryAccessFail;
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Memory access fail.");
                        break;
                    case 'F':
                        result |= SystemResult.WriteFail;
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, "Write fail.");
                        break;
                    default:
                        result |= SystemResult.BadResponse;
                        string mess = string.Format("Illegal character at end of download: {0:X02}h '{1}'", data[0], (char)data[0]);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, mess);
                        break;
                }
            }

            return result;
        }

        #endregion


        #region IRealtime Implementation

        /// <summary>
        /// Repeatedly reads scheduled realtime variables until StopTransaction is set, or for one
        /// pass when runonce is true. Each pass packs the address ranges of active, due entries
        /// into frames and reads a frame whenever the next range does not fit. Results are written
        /// back, then values are updated in a batch unless updated per frame, and the virtual knob
        /// position is sent. Device errors end the loop through commonerror; a normal stop closes
        /// the port and returns Success.
        /// </summary>
        protected override SystemResult realtime(bool runonce)
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open((int)DefaultECUSpeed))
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }
         
            // pagereset forces the first frame to send its page; currenthigh remembers the last
            // page set so repeats are skipped.
            bool pagereset = true;
            byte currenthigh = 0x00;

            while (!StopTransaction)
            {
                if (StopTransaction) break;

                LinkedListNode<RealtimeData> rd_node = RealtimeDataList.First;
                RealtimeFrame frame = null;

                while ((rd_node != null) && (!StopTransaction))
                {
                    RealtimeData rd = rd_node.Value;
                    // Byte-set flags are cleared on each visited entry, including ones skipped
                    // below, before any new data is gathered.
                    rd.ResetBytesSet();

                    // Inactive or not-yet-due entries only advance their schedule counter and are
                    // passed over this pass.
                    if ((!rd.Active) || (!rd.IsScheduledNow))
                    {
                        rd.NextScheduleLoop();
                        rd_node = rd_node.Next;
                        continue;
                    }

                    LinkedListNode<AddressRange> data_node = rd.Data.First;
                    while (data_node != null)
                    {
                        AddressRange data = data_node.Value;
                        if (frame == null)
                        {
                            // A frame is started from the first range that needs one, taking that
                            // range's device, data class, segment and start page.
                            frame = new RealtimeFrame(15, data.GetDevice(), data.GetDataClass(), data.GetSegment(), data.GetStartPage());
                        }

                        // When AddToFrame rejects the range, the current frame is read and
                        // discarded. The loop then comes round with data_node unchanged, so the
                        // same range starts a new frame; only an accepted range advances
                        // data_node.
                        if (!frame.AddToFrame(rd, data, false, 0))
                        {
                            if (MultiPageRealtime)
                            {
                                // With frames on pages 0x02, 0x02 and 0x03, SetRealtimePage is
                                // sent twice: once for the first frame and once at the change to
                                // 0x03.
                                if ((currenthigh != frame.HighAddress) || pagereset)
                                {
                                    dev.SetRealtimePage(frame.HighAddress);
                                    currenthigh = frame.HighAddress;
                                    pagereset = false;
                                }

                            }

                            DeviceResult devresult = readframe(frame, dev);
                            if (devresult != DeviceResult.Success)
                            {
                                return commonerror(SystemResultFromDeviceResult(devresult), out result, dev, "Realtime lost with result: " + devresult.ToString());
                            }
                            // Received bytes are copied to their entries before the frame is
                            // dropped, so the next range starts a fresh frame.
                            extractframedata(frame);
                            frame = null;
                        }
                        else
                        {
                            data_node = data_node.Next;
                        }
                    }

                    // The schedule counter advances after the entry's ranges are queued, whether
                    // or not its frame has been read yet.
                    rd.NextScheduleLoop();

                    rd_node = rd_node.Next;
                }

                // A partly filled frame left after the last entry is read here, so no queued range
                // waits until the next pass.
                if (frame != null)
                {
                    if (MultiPageRealtime)
                    {
                        if ((currenthigh != frame.HighAddress) || pagereset)
                        {
                            dev.SetRealtimePage(frame.HighAddress);
                            currenthigh = frame.HighAddress;
                            pagereset = false;
                        }
                    }

                    DeviceResult devresult = readframe(frame, dev);
                    if (devresult != DeviceResult.Success)
                    {
                        return commonerror(SystemResultFromDeviceResult(devresult), out result, dev, "Realtime lost with result: " + devresult.ToString());
                    }
                    extractframedata(frame);
                    frame = null;
                }

                // Batch mode stamps all entries with one time; only entries with every byte
                // received and changed data are updated. OnNewRealtimeData is raised each pass
                // even when nothing changed.
                if (!RealtimeUpdateOnEach)
                {
                    DateTime update = DateTime.Now;

                    rd_node = RealtimeDataList.First;
                    while ((rd_node != null) && (!StopTransaction))
                    {
                        if ((rd_node.Value.AllBytesSet) && (rd_node.Value.DataChanged))
                        {
                            rd_node.Value.Update(update, false);
                            rd_node.Value.ResetBytesSet();
                        }

                        rd_node = rd_node.Next;
                    }

                    OnNewRealtimeData(update);
                }


                // what about the knob?
                if (VirtualKnob != null)
                {
                    // A failed knob update raises OnRealtimeLost and ends the transaction like a
                    // failed frame read.
                    DeviceResult devresult = dev.SendVirtualKnobPosition(VirtualKnob.DecimalValue);
                    if (devresult != DeviceResult.Success)
                    {
                        OnRealtimeLost();
                        return commonerror(SystemResultFromDeviceResult(devresult), out result, dev, "CAN Failed to set virtual knob position with result: " + devresult.ToString());
                    }
                }

                // With nothing configured, the short sleep keeps the loop from spinning on the
                // port.
                if (RealtimeDataList.Count == 0)
                {
                    System.Threading.Thread.Sleep(50);
                }

                if (runonce)
                {
                    break;
                }
            }

            if (dev != null)
            {
                dev.Close();
            }


            // A loop that ends normally records Success as the last transaction result.
            m_lasttransactionresult = SystemResult.Success;
            logsystemresult(SystemResult.Success);
            return SystemResult.Success;
        }

        /// <summary>
        /// Reads every address in the frame with one request and a 500 ms timeout; any failure
        /// raises OnRealtimeLost before the device result is returned. frame.Length is cast to byte
        /// for the address count sent to the device.
        /// </summary>
        protected DeviceResult readframe(RealtimeFrame frame, SerialECUDevice dev)
        {
            DeviceResult devresult = DeviceResult.ParametersInvalid;
            if (frame == null)
            {
                return devresult;
            }
            if (frame.Length == 0)
            {
                return DeviceResult.ParametersInvalid;
            }

            devresult = dev.GetRealtimeVariable((byte)frame.Length, frame.Addresses, frame.Data, 500);
            if (devresult != DeviceResult.Success)
            {
                OnRealtimeLost();
            }
            return devresult;
        }


        /// <summary>
        /// Copies each mapping's slice of the frame's received bytes into its realtime entry
        /// starting at FirstOffset. With RealtimeUpdateOnEach, an entry whose bytes are all present
        /// and changed is updated at once with the current time and has its flags cleared;
        /// otherwise realtime updates it once per pass.
        /// </summary>
        protected void extractframedata(RealtimeFrame frame)
        {
            if (frame == null) return;

            LinkedListNode<RealtimeFrameMapping> mapnode;

            mapnode = frame.Mapping.First;
            while (mapnode != null)
            {
                mapnode.Value.Data.SetDataRange(mapnode.Value.Address, frame.Data, mapnode.Value.FirstOffset);
                if ((RealtimeUpdateOnEach) && (mapnode.Value.Data.AllBytesSet))
                {
                    if (mapnode.Value.Data.DataChanged)
                    {
                        mapnode.Value.Data.Update(DateTime.Now, true);

                        mapnode.Value.Data.ResetBytesSet();
                    }
                }

                mapnode = mapnode.Next;
            }
        }


        #endregion



        #region ICode Implementation

        /// <summary>
        /// Programs the code buffer. The port opens at the default speed, memory is checked, the
        /// ECU is optionally unlocked and the link switches to CodeTransferSpeed. Each data block
        /// is then written as Intel hex lines preceded by extended segment records, ending with a
        /// terminator. In robust mode each record waits for a one-byte reply; legacy mode writes
        /// without waiting.
        /// </summary>
        protected override SystemResult sendcode()
        {
            SystemResult result = SystemResult.NoSupport;

            SystemResult sysresult;

            logstartmethod();

            // An empty buffer stops the call before the port is opened.
            uint totalbytes = (uint)CodeBuffer.GetSummedLength();
            if (totalbytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No code bytes to send?");
            }
            string mess = string.Format("Total number of bytes to send: {0}", totalbytes);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open((int)DefaultECUSpeed))
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            // check that memory status is valid on ECU...
            sysresult = checkmemorystatus(dev, MemoryCheckTimeout, TransactionType.None);
            if (sysresult != SystemResult.Success)
            {
                return commonerror(sysresult, out result, dev, "Memory check failed.");
            }

            // do security check...
            if (UseSecurityCode)
            {
                DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                if (devresult != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}",devresult.ToString()));
                }
            }

            // start downloading...
            sysresult = changespeedfromdefault(dev, getsendcodespeed(dev));
            if (sysresult != SystemResult.Success)
            {
                return commonerror(sysresult, out result, dev, "Failed to change ECU baud rate.");
            }

            uint bytessent = 0;
            OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalbytes, bytessent);

            LinkedListNode<EldaRix.TextFile.IntelHex.DataBlock> node = CodeBuffer.Blocks.First;
 
            uint length;
            // lastsegment starts at 0, but first forces a segment record before the very first
            // line whatever the segment is.
            byte segment, lastsegment = 0;
            ushort address;
            ushort offset, sendlength;
            bool first = true;

            int count;
            byte[] chout = new byte[1];

            int linecount = 0;

            while (node != null)
            {
                EldaRix.TextFile.IntelHex.DataBlock block = node.Value;

                length = (uint)block.Length;
                // Only the low 8 bits of the block segment are kept.
                segment = (byte)(block.Segment);
                address = block.Address;
                offset = 0;

                while (length > 0)
                {
                    // needed here, don't trust ECU to remember the current page number.
                    // handshaking is done per-line in code mode...

                    sendlength = (ushort)length;
                    // Lines are capped at SendCodeBytesPerLine: a 40-byte block at 16 per line
                    // goes out as 16, 16 and 8.
                    if (sendlength > SendCodeBytesPerLine) sendlength = SendCodeBytesPerLine;
                    // A line may not cross the 64 KB boundary: at address 0xFFF8 a 16-byte line is
                    // cut to 0xFFFF - 0xFFF8 + 1 = 8 bytes, ending exactly at 0xFFFF.
                    if ((sendlength + address) > 0xFFFF) sendlength = (ushort)(0xFFFF-address+1); // exact fit to boundary only!


                    // A segment record is written before the first line and whenever the segment
                    // changes, including after a boundary crossing inside one block.
                    if (first || (lastsegment != segment))
                    {
                        string segchange = EldaRix.TextFile.IntelHex.IntelHexDocument.ToIntelHex16bitSegmentChangeString(segment, false);
                        dev.WriteString(segchange);
                        if (!LegacyCodeTransfer) // new style robust code download...
                        {
                            // In robust mode the segment record must be answered with '0' within
                            // 2000 ms; no reply or any other byte ends the transfer as TimeOut.
                            dev.ReadWithTimeout(1, chout, out count, 2000, 0);
                            if ((count == 0) || (chout[0] != (byte)'0'))
                            {
                                return commonerror(SystemResult.TimeOut, out result, dev, "Time out or error on segment change handshake");
                            }
                        }

                        first = false;
                        lastsegment = segment;
                    }

                    // The line takes sendlength bytes from the block data at offset, labelled with
                    // the current 16-bit address.
                    string send = EldaRix.TextFile.IntelHex.IntelHexDocument.ToIntelHexDataString(address, block.Data, offset, sendlength, false);
                    
                    if ((send == null)||(send == ""))
                    {
                        return commonerror(SystemResult.InvalidTransaction, out result, dev, "Failed to construct output intel hex line on line: " + linecount.ToString());
                    }

                    dev.WriteString(send);


                    // robust handshaking...

                    if (!LegacyCodeTransfer)
                    {
                        // Each line waits up to 2000 ms for one reply byte before the next is
                        // written.
                        dev.ReadWithTimeout(1, chout, out count, 2000, 0);

                        if (count == 0)
                        {
                            return commonerror(SystemResult.TimeOut, out result, dev, "Time out waiting for handshaking on line:" + linecount.ToString());
                        }

                        switch ((char)chout[0])
                        {
                            // '0' accepts the line; 'C', '1' and '2' map to checksum,
                            // write-protect and programming-voltage failures, and any other byte
                            // is BadResponse with its decimal value logged.
                            case '0':
                                break; // continue.

                            case 'C':
                                return commonerror(SystemResult.CheckSumFail, out result, dev, "Checksum failure on line: " + linecount.ToString());

                            case '1':
                                return commonerror(SystemResult.WriteFail, out result, dev, "Memory write protected on line: " + linecount.ToString());

                            case '2':
                                return commonerror(SystemResult.NoProgramVoltage, out result, dev, "No programming voltage on line: " + linecount.ToString());

                            default:
                                return commonerror(SystemResult.BadResponse, out result, dev, "Illegal character recieved on line: " + linecount.ToString() + " character is " + chout[0].ToString() + " decimal");
                        }

                    }


                    linecount++;

                    // address is 16-bit, so a line ending at 0xFFFF leaves it at 0 for the test
                    // below.
                    length = length - sendlength;
                    address = (ushort)(address + sendlength);
                    offset = (ushort)(offset + sendlength);
                    bytessent += sendlength;
                    OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalbytes, bytessent);

                    // Wrapping to 0 moves to the next segment: after the 8-byte line at 0xFFF8,
                    // segment 3 becomes 4 and the next line is preceded by a new segment record.
                    if(address == 0)
                    {
                            segment++; 

                    }
                }

                node = node.Next;
            }


            // terminate.
            dev.WriteIntelHexTerminator();
            // The terminator is written without reading a reply; reaching here means each line was
            // accepted, or at least written in legacy mode, so Success is returned.
            dev.Close();


            result = SystemResult.Success;

            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Runs the currently selected function. The port opens through the parameterless Open and
        /// the ECU may be unlocked first. The function's code, proceed byte and command string are
        /// then sent, and one reply byte is awaited for up to DefaultTimeout milliseconds and
        /// compared with SerialConfirm. A null CurrentFunction gives InvalidParameters without
        /// touching the device.
        /// </summary>
        protected override SystemResult sendcommand()
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (CurrentFunction == null)
            {
                result = SystemResult.InvalidParameters;
            }
            else
            {

                SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

                if (dev == null)
                {
                    result = SystemResult.NoDevice;
                }
                else if (!dev.Open())
                {
                    result = SystemResult.NoPort;
                }
                else
                {
                    // do security check...
                    if (UseSecurityCode)
                    {
                        DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                        if (devresult != DeviceResult.Success)
                        {
                            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}",devresult.ToString()));
                        }
                    }

                    // The function code is cast to byte, so only its low 8 bits are sent.
                    DeviceResult command = dev.SendCommand((byte)(CurrentFunction.Code), CurrentFunction.SerialProceed, CurrentFunction.Command);
                    result = SystemResultFromDeviceResult(command);

                    // A Success result from SendCommand leads to waiting for the confirm byte
                    // here, while a failed send returns straight away with its result.
                    if (result == SystemResult.Success)
                    {
                        bool found = false;
                        byte data = 0;
                        DateTime start = DateTime.Now;
                        TimeSpan elapsed = DateTime.Now - start;

                        OnProgress(TransactionType.SendCommand, TransactionStage.WaitingForConfirm, CurrentFunction.DefaultTimeout, elapsed.TotalMilliseconds);

                        // The wait polls without sleeping, and the first byte received ends it
                        // whatever its value.
                        while (elapsed.TotalMilliseconds <= CurrentFunction.DefaultTimeout)
                        {
                            if (dev.Read(out data))
                            {
                                found = true;
                                break; // while.
                            }

                            elapsed = DateTime.Now - start;
                            OnProgress(TransactionType.SendCommand, TransactionStage.WaitingForConfirm, CurrentFunction.DefaultTimeout, elapsed.TotalMilliseconds);
                        }

                        // No byte gives TimeOut, the expected byte gives Success, and any other
                        // byte is logged as BadResponse with its decimal value.
                        if (!found)
                        {
                            result = SystemResult.TimeOut;
                        }
                        else if (data == CurrentFunction.SerialConfirm)
                        {
                            result = SystemResult.Success;
                        }
                        else
                        {
                            result = SystemResult.BadResponse;
                            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsError, string.Format("Bad confirm character for command. Character is {0} decimal.",data.ToString()));
                        }

                    }

                    // Close runs for each opened path here, whether the command succeeded, failed
                    // to send or got a bad reply.
                    dev.Close();
                }
            }

            logsystemresult(result);
            return result;
        }
        #endregion

        #region ISendData Implementation
        protected override SystemResult senddata()
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            uint totaljobbytes = 0;

            LinkedListNode<AddressRange> node = SendDataList.First;
            while (node != null)
            {
                totaljobbytes += (uint)(node.Value.Length);
                node = node.Next;
            }

            if (totaljobbytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No bytes to send?");
            }

            string mess = string.Format("Total number of bytes to send: {0} in {1} maps", totaljobbytes, SendDataList.Count);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, mess);

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open((int)DefaultECUSpeed))
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            // check that memory status is valid on ECU...
            result = checkmemorystatus(dev, MemoryCheckTimeout, TransactionType.None);
            if (result != SystemResult.Success)
            {
                return commonerror(result, out result, dev, "Memory check failed.");
            }

            // do security check...
            if (UseSecurityCode)
            {
                DeviceResult devresult = dev.SendSecurityCode(SecurityCode);
                if (devresult != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devresult.ToString()));
                }
            }

            // start downloading...
            result = changespeedfromdefault(dev, getsenddataspeed(dev));
            if (result != SystemResult.Success)
            {
                return commonerror(result, out result, dev, "Failed to change ECU baud rate.");
            }

            uint progress = 0;

            OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totaljobbytes, progress);

            result = SystemResult.Success;
            bool firstblock = true;
            bool lastblock = false;
            node = SendDataList.First;
            while (node != null)
            {
                if (node.Next == null) lastblock = true;

                bool setup = firstblock || !CompoundDownloads;
                bool terminate = lastblock || !CompoundDownloads;

                result = managesendblock(dev, node.Value, totaljobbytes, ref progress, setup, terminate, lastblock);
                if (result != SystemResult.Success)
                {
                    break;
                }
                firstblock = false;

                node = node.Next;
            }

            dev.Close();

            logsystemresult(result);
            return result;
        }

        #endregion


        #region IEcuIdentification Members

        /// <summary>
        /// SerialECUSystem.GetIdentifier. The method gets the primary device then opens it. An attempt is made to get the ID
        /// which is deferred to the actual device. The device is then closed and results logged.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override SystemResult GetIdentifier(out string id)
        {
            // id starts null so callers see null when the system is busy or the port will not
            // open.
            id = null;
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            // Requires the Ready status; otherwise SystemBusy is returned with no log message and
            // the port is left alone.
            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetIdentifier(out id));

            dev.Close();
            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Reads the ECU serial number with the same Ready check, open, single device call and
        /// close as GetIdentifier; serial is null on early returns.
        /// </summary>
        public override SystemResult GetSerialNumber(out string serial)
        {
            serial = null;
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetSerialNumber(out serial));

            dev.Close();
            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Reads the boot block identifier through the same Ready, open, query and close sequence;
        /// id stays null when the call cannot start.
        /// </summary>
        public override SystemResult GetBootBlockIdentifier(out string id)
        {
            id = null;
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetBootBlockIdentifier(out id));

            dev.Close();
            logsystemresult(result);
            return result;
        }
        #endregion

        #region IECUCommand Members

        /// <summary>
        /// This is a specialist direct mode perform anything method that can be called
        /// at specialist project level.
        /// </summary>
        /// <param name="specialcode"></param>
        /// <param name="proceedcode"></param>
        /// <param name="commandstring"></param>
        /// <param name="confirmcode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override SystemResult SendCommandDirect(ushort specialcode, byte proceedcode, string commandstring, byte confirmcode, uint timeout)
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            DeviceResult devresult;

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            // send the command...
            devresult = dev.SendCommand((byte)specialcode, proceedcode, commandstring);
            // Unlike sendcommand, no security code is sent first, and the confirm wait is left to
            // CompleteCommand with the caller's code and timeout. specialcode is cast to byte,
            // keeping its low 8 bits, so 0x0123 is sent as 0x23.
            if (devresult != DeviceResult.Success)
            {
                return commonerror(SystemResultFromDeviceResult(devresult), out result, dev, "Failed to start command with result: " + devresult.ToString());
            }

            // timeout is cast to int for the device call, in the same milliseconds the caller
            // supplied.
            devresult = dev.CompleteCommand(confirmcode, (int)timeout, true);
            if (devresult != DeviceResult.Success)
            {
                return commonerror(SystemResultFromDeviceResult(devresult), out result, dev, "Failed to complete command with result: " + devresult.ToString());
            }

            result = SystemResult.Success;

            dev.Close();
            logsystemresult(result);
            return result;
        }




        #endregion

        #region ISecure Members
        /// <summary>
        /// Writes a new security code through the device, with the same Ready check and open/close
        /// pattern; the UseSecurityCode and SecurityCode values this system sends before transfers
        /// are not changed here.
        /// </summary>
        public override SystemResult SetSecurityCode(string code)
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }


            result = SystemResultFromDeviceResult(dev.SetSecurityCode(code));

            dev.Close();
            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Reads the ECU's security code through the device; code stays null when the system is
        /// busy or the port fails to open.
        /// </summary>
        public override SystemResult GetSecurityCode(out string code)
        {
            code = null;
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetSecurityCode(out code));

            dev.Close();
            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Sends a lock code through the device under the same Ready, open and close sequence as
        /// the other security calls.
        /// </summary>
        public override SystemResult SendLockCode(string code)
        {
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.SendLockCode(code));

            dev.Close();
            logsystemresult(result);
            return result;
        }
        #endregion




        #region IEcuTestRealtime Members

        /// <summary>
        /// Reads one 16-bit realtime value with a 500 ms timeout; the address is split into page
        /// and offset bytes, so 0x1234 is sent as 0x12 and 0x34. data is 0 on early returns.
        /// </summary>
        public override SystemResult Get16bitRealtime(ushort address, out ushort data)
        {
            data = 0;
            SystemResult result = SystemResult.NoSupport;
            logstartmethod();

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result, null, null);
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.Get16bitRealtimeVariable((byte)(address >> 8), (byte)(address & 0xFF), out data, 500));

            dev.Close();
            logsystemresult(result);
            return result;
        }

        #endregion

        #region IEngineRunning Members

        /// <summary>
        /// Reads the configured engine-speed value over realtime and returns true only when the
        /// read succeeds and the masked value differs from Target. It returns false when no value
        /// is configured, a realtime transaction is running, the port cannot be opened or the read
        /// fails.
        /// </summary>
        public override bool IsEngineRunning()
        {
            if ((NoEngineSpeedValue == null) || (Status == SystemStatus.Realtime))
            {
                return false;
            }

            SerialECUDevice dev = GetPrimaryDevice() as SerialECUDevice;

            bool closelater = false;
            // The port is opened here only if closed and closed again only in that case, so
            // loaddata and senddata, which call this with the port open, keep their connection.
            if (!dev.IsOpen)
            {
                closelater = true;
                if (!dev.Open())
                {
                    return false;
                }
            }
              
            bool noengine;

            byte[] addresses = new byte[2];
            byte[] data = new byte[2];

            // For Address 0x0340 with default latch settings, the page is 0x03 and the addresses
            // are 0x40 and 0x23; for 0x0341 they are 0x41 and 0x42.
            addresses[0] = (byte)(NoEngineSpeedValue.Address & 0xFF);
            addresses[1] = (byte)(addresses[0] + 1);
            if (UseLatchByte && (addresses[0] % 2 == 0))
            {
                addresses[1] = UpperLatchByte;
            }

            noengine = false;
            if (MultiPageRealtime)
            {
                dev.SetRealtimePage((byte)(NoEngineSpeedValue.Address >> 8));
            }
            if (dev.GetRealtimeVariable(2, addresses, data, 100) == DeviceResult.Success)
            {
                // The two bytes form a little-endian value: 0x50 and 0x01 give 0x0150, and with
                // Mask 0xFF00 and Target 0 the masked 0x0100 differs, so true is returned.
                ushort value = (ushort)(data[0] + (data[1] << 8));
                if ((value & NoEngineSpeedValue.Mask) != NoEngineSpeedValue.Target)
                {
                    noengine = true;
                }
            }

            if (closelater)
            {
                dev.Close();
            }

            return noengine;
            
        }



        #endregion

    }
}
