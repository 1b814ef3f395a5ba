/*
 * Carries out ECU operations through the primary USB device: erasing, code and data transfer,
 * commands, identity fields and realtime polling. Most operations follow one pattern. They open
 * the device, optionally unlock group security, do their work and close the device again. A failed
 * unlock is only logged as a warning, and the operation still goes ahead. Transfers move at most
 * 56 bytes per device call and report each step through OnProgress. Realtime polling packs
 * mappings into RealtimeFrame objects, reads them as 16-bit words and copies the bytes back into
 * the RealtimeData items. The public query and set methods refuse to run unless Status is Ready.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using EldaRix.IO.USB;
using EldaRix.TextFile.IntelHex;

namespace EldaRix.IO.USB
{
    /// <summary>
    /// General class for ECU systems implemented via USB device
    /// </summary>
    public class USBECUSystem : ECUSystem
    {
        public USBECUSystem()
        {
            // Puts the object into its initial state through the same Reset path that callers use
            // later.
            Reset();
        }

        public override void Reset()
        {
            // Adds no state of its own, so resetting is left entirely to ECUSystem.
            base.Reset();
        }

        #region abstractimplementation

        /// <summary>
        /// Delegates to the shared createrealtimedatalist helper and passes true.
        /// </summary>
        protected override bool CreateRealtimeDataList() { return createrealtimedatalist(true); }

        /// <summary>
        /// Handles USBDevice.NewProgress events and forwards them to the base OnProgress, dropping
        /// the device argument. It is attached only for the length of a legacy command.
        /// </summary>
        protected void ecu_NewProgress(Device dev, TransactionType type, TransactionStage stage, double total, double current)
        {
            base.OnProgress(type, stage, total, current);
        }

        protected override SystemResult erasecode()
        {
            // Passes EraseCodeCPUMask to the log entry, unlike the other operations, which call
            // logstartmethod with no arguments.
            logstartmethod(EraseCodeCPUMask);

            SystemResult result = SystemResult.NoSupport;

            USBDevice dev = (USBDevice)GetPrimaryDevice();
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
                DeviceResult legacyret;

                // The unlock result only produces a warning. The erase is still attempted, and a
                // locked ECU will show up in the result of the erase call itself.
                if (UseSecurityCode)
                {
                    legacyret = dev.UnlockGroupSecurity(SecurityCode);
                    if (legacyret != DeviceResult.Success)
                    {
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", legacyret.ToString()));
                    }
                }

                // The device returns the number of milliseconds the erase takes, and this method
                // waits that long before it reports the outcome.
                legacyret = dev.EraseCode(out ushort delay);

                result = SystemResultFromDeviceResult(legacyret);

                if (result == SystemResult.Success)
                {
                    // Progress is expressed in milliseconds: total is the erase delay and current
                    // is the time elapsed so far.
                    OnProgress(TransactionType.EraseCode, TransactionStage.ErasingCode, delay, 0);

                    DateTime start = DateTime.Now;
                    TimeSpan elapsed = DateTime.Now - start;
                    // Polls every 100 ms until the delay has passed. For example, with a delay of
                    // 500 the loop runs about five or six times, and the last progress report may
                    // slightly exceed the total.
                    while (elapsed.TotalMilliseconds <= delay)
                    {
                        System.Threading.Thread.Sleep(100);
                        elapsed = DateTime.Now - start;
                        OnProgress(TransactionType.EraseCode, TransactionStage.ErasingCode, delay, elapsed.TotalMilliseconds);
                    }

                }

                dev.Close();
            }

            logsystemresult(result);

            return result;
        }

        protected override SystemResult erasedata()
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            USBDevice dev = (USBDevice)GetPrimaryDevice();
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
                DeviceResult legacyret;

                if (UseSecurityCode)
                {
                    legacyret = dev.UnlockGroupSecurity(SecurityCode);
                    if (legacyret != DeviceResult.Success)
                    {
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", legacyret.ToString()));
                    }
                }

                // The handler is attached just before the command and detached just after it. If
                // it stayed attached, repeated calls would add further handlers and each device
                // progress event would be reported more than once.
                dev.NewProgress += ecu_NewProgress;

                // Erases data by sending a fixed legacy command (code 11, proceed code 0) instead
                // of using a dedicated device call.
                legacyret = dev.SendLegacyCommand(11, 0, "G");

                result = SystemResultFromDeviceResult(legacyret);

                dev.NewProgress -= ecu_NewProgress;

                dev.Close();
            }

            logsystemresult(result);

            return result;
        }

        protected override SystemResult loaddata()
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            LinkedListNode<AddressRange> n;
            AddressRange ar;

            // Sums the lengths of all ranges before anything is read, so that progress has a fixed
            // total. An empty list, or only zero-length ranges, gives InvalidParameters and never
            // opens the device.
            uint totalBytes = 0;
            n = LoadDataList.First;
            while (n != null)
            {
                totalBytes += (uint)n.Value.Length;
                n = n.Next;
            }

            if (totalBytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No bytes to load?");
            }

            string txt = string.Format("Total number of bytes to load: {0} in {1} maps", totalBytes, LoadDataList.Count);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, txt);

            uint bytesRemaining;
            uint transactionSize;
            uint bytesCopied;

            USBDevice dev;
            DeviceResult legacyret;
            ushort address;
            DataClass dc;
            byte seg;

            byte[] data;

            dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            if (UseSecurityCode)
            {
                // As in the other operations, a failed unlock only leads to a warning and the
                // transfer still goes ahead.
                legacyret = dev.UnlockGroupSecurity(SecurityCode);
                if (legacyret != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", legacyret.ToString()));
                }
            }

            bytesCopied = 0;

            base.OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalBytes, bytesCopied);

            n = LoadDataList.First;

            // One 56-byte buffer is reused for every chunk. The device never receives a size
            // larger than 56, which also fits the byte cast in the ReadData call.
            data = new byte[56];

            while (n != null)
            {
                ar = n.Value;

                address = ar.GetStartAddress();
                bytesRemaining = (uint)ar.Length;
                dc = ar.GetDataClass();
                seg = (byte)ar.GetSegment();


                // Splits each range into chunks of at most 56 bytes. For example, a range of 130
                // bytes is read as 56, 56 and then 18 bytes, at start, start+56 and start+112.
                while (bytesRemaining > 0)
                {
                    if (bytesRemaining >= 56)
                    {
                        transactionSize = 56;
                    }
                    else
                    {
                        transactionSize = bytesRemaining;
                    }

                    // A failed read stops the whole load at once. Ranges earlier in the list keep
                    // the data already copied into them, and the device is passed to commonerror.
                    legacyret = dev.ReadData(dc, seg, address, (byte)transactionSize, data);

                    if (legacyret != DeviceResult.Success)
                    {
                        return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev,
                            string.Format("USB ReadData operation failed with result {0}. Section size {1}. Class {2:X02}, seg {3:X02}, address {4:X04}.",
                                          legacyret,
                                          transactionSize, dc, seg, address)
                                          );
                    }

                    // Stores the chunk into the range at the device address it came from, taking
                    // it from the start of the buffer.
                    ar.SetDataAtAddress(address, (ushort)transactionSize, data, 0);
                    address += (ushort)transactionSize;
                    bytesRemaining -= transactionSize;
                    bytesCopied += transactionSize;

                    OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalBytes, bytesCopied);

                    // Waits 2 ms between chunk reads.
                    Thread.Sleep(2);
                }

                n = n.Next;
            }

            dev.Close();

            result = SystemResult.Success;
            logsystemresult(result);
            return result;
        }

        protected override SystemResult realtime(bool runonce)
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            LinkedListNode<RealtimeData> n;
            LinkedListNode<AddressRange> an;
            RealtimeData rd;
            RealtimeFrame frame;
            AddressRange ar;
            DeviceResult legacyret;
            DateTime time;

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            // Each pass of this loop is one complete scan of RealtimeDataList. The loop ends when
            // StopTransaction is set, or after the first pass when runonce is true.
            while (!StopTransaction)
            {
                n = RealtimeDataList.First;
                frame = null;

                while (n != null && !StopTransaction)
                {
                    rd = n.Value;

                    // Clears the byte-set flags before this scan fills the item again.
                    rd.ResetBytesSet();

                    // Items that are inactive or not due still advance their schedule, so that an
                    // item polled every few passes comes due again later.
                    if (!rd.Active || !rd.IsScheduledNow)
                    {
                        rd.NextScheduleLoop();
                        n = n.Next;
                        continue;
                    }

                    an = rd.Data.First;
                    while (an != null)
                    {
                        ar = an.Value;

                        if (frame == null)
                        {
                            // A new frame takes its device, data class, segment and start page
                            // from the first range placed in it.
                            frame = new RealtimeFrame(60,
                                                      ar.GetDevice(), ar.GetDataClass(),
                                                      ar.GetSegment(), ar.GetStartPage());
                        }

                        // When AddToFrame refuses the range, the frame is read and emptied without
                        // moving to the next range. The same range is then tried again in a fresh
                        // frame on the next loop step.
                        if (!frame.AddToFrame(rd, ar, false, 0))
                        {
                            // frame is full, send and get data

                            if ((legacyret = readframe(frame, dev)) != DeviceResult.Success)
                            {
                                // A lost frame read ends the realtime session with the mapped
                                // error. readframe has already raised OnRealtimeLost at this
                                // point.
                                return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev, "Realtime lost with result: " + legacyret.ToString());
                            }

                            extractframedata(frame);

                            frame = null;
                        }
                        else
                        {
                            // Mapping fits in the frame, so go to next mapping

                            an = an.Next;
                        }
                    }

                    rd.NextScheduleLoop();
                    n = n.Next;
                }

                // Ranges still waiting in a frame that never filled up are read here, so no
                // scheduled data is left out of a pass.
                if (frame != null)
                {
                    // Data for the last map didn't fit in the last frame, or was the last map

                    if ((legacyret = readframe(frame, dev)) != DeviceResult.Success)
                    {
                        return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev, "Realtime lost with result: " + legacyret.ToString());
                    }

                    extractframedata(frame);

                    frame = null;
                }

                if (!RealtimeUpdateOnEach)
                {
                    // Not updating as we are going
                    // so collect all data, then update

                    time = DateTime.Now;

                    n = RealtimeDataList.First;
                    while (n != null && !StopTransaction)
                    {
                        // Only items that received every byte in this pass and whose value changed
                        // are updated, and all of them share the one timestamp given to
                        // OnNewRealtimeData.
                        if (n.Value.AllBytesSet && n.Value.DataChanged)
                        {
                            n.Value.Update(time, false);
                            n.Value.ResetBytesSet();
                        }

                        n = n.Next;
                    }

                    OnNewRealtimeData(time);
                }

                if (VirtualKnob != null)
                {
                    // The virtual knob position is sent once per pass, after the data reads. If
                    // sending fails, realtime is reported as lost and the session ends.
                    legacyret = dev.SendVirtualMappingKnob(VirtualKnob.DecimalValue);

                    if (legacyret != DeviceResult.Success)
                    {
                        OnRealtimeLost();
                        return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev, "USB Failed to set virtual knob position with result: " + legacyret.ToString());
                    }
                }




                // Without this pause, an empty list would make the loop spin without any delay
                // between passes.
                if (RealtimeDataList.Count == 0) Thread.Sleep(50); // slow things down if no realtime actvivty is present

                if (runonce) break;

            }

            if (dev != null)
            {
                dev.Close();
            }

            // Reaching this point counts as success whether the loop was stopped or run only once.
            m_lasttransactionresult = SystemResult.Success;
            logsystemresult(SystemResult.Success);
            return SystemResult.Success;
        }

        /// <summary>
        /// Reads one frame as 16-bit words and puts the bytes back into frame.Data in little-endian
        /// order. A failed read raises OnRealtimeLost before the result is returned.
        /// </summary>
        protected DeviceResult readframe(RealtimeFrame frame, USBDevice dev)
        {
            DeviceResult result = DeviceResult.ParametersInvalid;

            if (frame == null) return result;
            // The frame must hold a whole number of words. An empty or odd-length frame is
            // rejected before any device access.
            if (frame.Length == 0 || frame.Length % 2 != 0) return DeviceResult.ParametersInvalid;

            // Convert 8 bit to 16 bit addresses

            uint i;
            // For example, a frame of length 6 becomes 3 words, read at HighAddress:Addresses[0],
            // HighAddress:Addresses[2] and HighAddress:Addresses[4]. The odd-indexed address bytes
            // are not used.
            uint words = (uint)(frame.Length / 2);
            ushort[] addr = new ushort[words];

            for (i = 0; i < words; i++)
            {
                // Each word address is built from the frame's shared high byte and the low address
                // byte of each even byte slot.
                addr[i] = (ushort)((frame.HighAddress << 8) + frame.Addresses[i * 2]);
            }

            ushort[] data16 = new ushort[words];
            // The word count is cast to a byte, so the frame length decides how many words one
            // device call requests.
            result = dev.Read16bitRealtime((byte)words, addr, data16);

            if (result == DeviceResult.Success)
            {
                for (i = 0; i < words; i++)
                {
                    // A word 0x1234 becomes Data[i*2] = 0x34 and Data[i*2+1] = 0x12. The low byte
                    // goes first to match the byte addresses built above.
                    frame.Data[i * 2] = (byte)(data16[i] & 0x00FF);
                    frame.Data[i * 2 + 1] = (byte)((data16[i] & 0xFF00) >> 8);
                }
            }

            if (result != DeviceResult.Success)
            {
                OnRealtimeLost();
            }

            return result;
        }

        /// <summary>
        /// Copies each mapping's bytes out of the frame's data buffer into its RealtimeData item,
        /// starting at the mapping's FirstOffset, at the mapping's address.
        /// </summary>
        protected void extractframedata(RealtimeFrame frame)
        {
            if (frame == null) return;

            LinkedListNode<RealtimeFrameMapping> n = frame.Mapping.First;
            while (n != null)
            {
                n.Value.Data.SetDataRange(n.Value.Address, frame.Data, n.Value.FirstOffset);

                // Only update immediately if Each setting is true (all data comes from a single read)

                if (RealtimeUpdateOnEach && n.Value.Data.AllBytesSet && n.Value.Data.DataChanged)
                {
                    // The update here is stamped with the current time, so each item gets its own
                    // time in this mode. The other mode uses one shared time per pass.
                    n.Value.Data.Update(DateTime.Now, true);
                    n.Value.Data.ResetBytesSet();
                }

                n = n.Next;
            }
        }

        protected override SystemResult sendcode()
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            LinkedListNode<DataBlock> n;
            DataBlock db;

            // The total comes from the whole code buffer, so it is the denominator for every
            // progress report in this method.
            uint totalBytes = (uint)CodeBuffer.GetSummedLength();

            if (totalBytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No code bytes to send?");
            }

            string txt = string.Format("Total number of bytes to send: {0}", totalBytes);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, txt);

            uint bytesRemaining;
            uint transactionSize;
            uint bytesCopied;

            USBDevice dev;
            DeviceResult legacyret;
            ushort address;
            ushort tmpaddr;
            byte seg;

            byte[] data;

            dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            { 
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            bytesCopied = 0;

            base.OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalBytes, bytesCopied);

            // Each block keeps two positions that move together: address is the target in the ECU,
            // and tmpaddr is the offset within the block's own data.
            n = CodeBuffer.Blocks.First;

            data = new byte[56];

            while (n != null)
            {
                db = n.Value;

                bytesRemaining = (uint)db.Length;
                seg = (byte)db.Segment;
                address = db.Address;

                tmpaddr = 0;
                

                while (bytesRemaining > 0)
                {
                    transactionSize = bytesRemaining;

                    if (transactionSize > 56)
                    {
                        transactionSize = 56;
                    }

                    // Stops a chunk from crossing the end of a 64K segment. For example, at
                    // address 0xFFF0 only 0x10000 - 0xFFF0 = 16 bytes fit, so a 56-byte chunk is
                    // cut to 16.
                    if ((0xffff - address + 1) < (int)transactionSize)
                    {
                        transactionSize = (uint)(0xffff - address + 1);
                    }

                    // Copies transactionSize bytes from the block, starting at offset tmpaddr,
                    // into the start of the reusable buffer.
                    db.CopyData(data, transactionSize, tmpaddr, 0);

                    legacyret = dev.WriteCode(seg, address, (byte)transactionSize, data);

                    if (legacyret != DeviceResult.Success)
                    {
                        return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev,
                            string.Format("USB WriteCode operation failed with result {0}. Section size {1}. seg {2:X02}, address {3:X04}.",
                                          legacyret,
                                          transactionSize, seg, address)
                                          );
                    }

                    bytesRemaining -= transactionSize;
                    // Address is a ushort, so a chunk that ends exactly at the segment boundary
                    // wraps it to 0. In the example above, 0xFFF0 + 16 gives 0.
                    address += (ushort)transactionSize;

                    bytesCopied += transactionSize;

                    tmpaddr += (ushort)transactionSize;

                    OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalBytes, bytesCopied);

                    // Run out of address space

                    if (address == 0)
                    {
                        // The address wrapped to 0, so the next chunk is written at the start of
                        // the next segment. A block can therefore span segments.
                        seg++;
                    }                    
                }

                n = n.Next;
            }

            // Block write terminate package
            legacyret = dev.TerminateCodeWrite();

            if (legacyret != DeviceResult.Success)
            {
                return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev,
                    string.Format("USB TerminateDataDownload operation failed with result {0}.",
                                  legacyret)
                                  );
            }

            dev.Close();

            result = SystemResult.Success;

            logsystemresult(result);

            return result;
        }

        /// <summary>
        /// Sends the legacy command described by CurrentFunction, using its code and command
        /// string. Without a current function it returns InvalidParameters and never touches the
        /// device.
        /// </summary>
        protected override SystemResult sendcommand()
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (CurrentFunction != null)
            {
                DeviceResult legacyret;

                USBDevice dev = (USBDevice)GetPrimaryDevice();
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


                    if (UseSecurityCode)
                    {
                        legacyret = dev.UnlockGroupSecurity(SecurityCode);
                        if (legacyret != DeviceResult.Success)
                        {
                            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", legacyret.ToString()));
                        }
                    }

                    dev.NewProgress += ecu_NewProgress;

                    legacyret = dev.SendLegacyCommand(CurrentFunction.Code, 0, CurrentFunction.Command);

                    result = SystemResultFromDeviceResult(legacyret);

                    dev.NewProgress -= ecu_NewProgress;

                    dev.Close();
                }
            }
            else
            {
                result = SystemResult.InvalidParameters;
            }

            logsystemresult(result);

            return result;
        }

        protected override SystemResult senddata()
        {
            logstartmethod();

            // Mirrors loaddata in the opposite direction. Each chunk of at most 56 bytes is taken
            // from the range at its device address and then written with WriteData.
            SystemResult result = SystemResult.NoSupport;

            LinkedListNode<AddressRange> n;
            AddressRange ar;

            uint totalBytes = 0;
            n = SendDataList.First;
            while (n != null)
            {
                totalBytes += (uint)n.Value.Length;
                n = n.Next;
            }

            if (totalBytes == 0)
            {
                return commonerror(SystemResult.InvalidParameters, out result, null, "No bytes to send?");
            }

            string txt = string.Format("Total number of bytes to send: {0} in {1} maps", totalBytes, SendDataList.Count);
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, txt);

            uint bytesRemaining;
            uint transactionSize;
            uint bytesCopied;

            USBDevice dev;
            DeviceResult legacyret;
            ushort address;
            DataClass dc;
            byte seg;

            byte[] data;

            dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            if (UseSecurityCode)
            {
                legacyret = dev.UnlockGroupSecurity(SecurityCode);
                if (legacyret != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", legacyret.ToString()));
                }
            }

            bytesCopied = 0;

            base.OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalBytes, bytesCopied);

            seg = 0;

            n = SendDataList.First;

            data = new byte[56];

            while (n != null)
            {
                ar = n.Value;

                address = ar.GetStartAddress();
                bytesRemaining = (uint)ar.Length;
                dc = ar.GetDataClass();
                seg = (byte)ar.GetSegment();


                while (bytesRemaining > 0)
                {
                    if (bytesRemaining >= 56)
                    {
                        transactionSize = 56;
                    }
                    else
                    {
                        transactionSize = bytesRemaining;
                    }

                    ar.GetDataAtAddress(address, (ushort)transactionSize, data);

                    // A failed write stops the send at once. Chunks already written stay on the
                    // ECU.
                    legacyret = dev.WriteData(dc, seg, address, (byte)transactionSize, data);

                    if (legacyret != DeviceResult.Success)
                    {
                        return commonerror(SystemResultFromDeviceResult(legacyret), out result, dev,
                            string.Format("USB WriteData operation failed with result {0}.", legacyret));
                    }

                    address += (ushort)transactionSize;
                    bytesRemaining -= transactionSize;
                    bytesCopied += transactionSize;

                    OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalBytes, bytesCopied);

                    // Waits 2 ms between writes, matching the pause used when loading.
                    Thread.Sleep(2);
                }

                n = n.Next;
            }

            dev.Close();

            result = SystemResult.Success;
            logsystemresult(result);
            return result;
        }

        /// <summary>
        /// Every query and set method below follows the same pattern. Each checks that Status is
        /// Ready, otherwise it returns SystemBusy. Then it opens the device, makes one device call,
        /// closes the device and maps the DeviceResult to a SystemResult.
        /// </summary>
        public override SystemResult GetIdentifier(out string id)
        {
            // The out value is null before any check, so a caller receives null on every failure
            // path.
            id = null;

            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetIdentifier(out id));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        public override SystemResult GetSerialNumber(out string serial)
        {
            serial = null;

            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetSerialNumber(out serial));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        public override SystemResult GetBootBlockIdentifier(out string id)
        {
            id = null;

            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetBootBlockIdentifier(out id));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        public override SystemResult GetBillOfMaterialsNumber(out string id)
        {
            id = null;

            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.GetBillOfMaterialsNumber(out id));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        public override SystemResult SetBillOfMaterialsNumber(string id)
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.SetBillOfMaterialsNumber(id));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        /// <summary>
        /// Accepts only text that parses as an unsigned 32-bit number. For example, "12345" becomes
        /// 12345, while "-1", "abc" or an empty string return InvalidParameters without logging or
        /// opening the device.
        /// </summary>
        public override SystemResult SetSerialNumber(string serial)
        {
            uint serNum;

            if (!uint.TryParse(serial, out serNum)) return SystemResult.InvalidParameters;

            return SetSerialNumber(serNum);
        }

        public override SystemResult SetSerialNumber(uint serial)
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.SetSerialNumber(serial));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        /// <summary>
        /// Only specialcode and commandstring reach the device, and the proceed code is sent as 0.
        /// The command does not report progress, because no NewProgress handler is attached here.
        /// </summary>
        public override SystemResult SendCommandDirect(ushort specialcode, byte proceedcode, string commandstring, byte confirmcode, uint timeout)
        {
            logstartmethod();

            SystemResult result = SystemResult.NoSupport;


            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            result = SystemResultFromDeviceResult(dev.SendLegacyCommand(specialcode, 0, commandstring));

            dev.Close();

            logsystemresult(result);

            return result;
        }

        /// <summary>
        /// Security codes cannot be set, read or sent as lock codes through this system. These
        /// three methods return NoSupport without touching the device.
        /// </summary>
        public override SystemResult SetSecurityCode(string code)
        {
            return SystemResult.NoSupport;
        }

        public override SystemResult GetSecurityCode(out string code)
        {
            code = null;
            return SystemResult.NoSupport;
        }

        public override SystemResult SendLockCode(string code)
        {
            return SystemResult.NoSupport;
        }

        /// <summary>
        /// Reads one word at the given address in a single realtime read. data stays 0 unless the
        /// read succeeds.
        /// </summary>
        public override SystemResult Get16bitRealtime(ushort address, out ushort data)
        {
            data = 0;

            logstartmethod();

            SystemResult result = SystemResult.NoSupport;

            if (Status != SystemStatus.Ready)
            {
                return commonerror(SystemResult.SystemBusy, out result);
            }

            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.Open())
            {
                return commonerror(SystemResult.NoPort, out result, null, "No port?");
            }

            ushort[] add = new ushort[] { address };
            ushort[] dat = new ushort[1];

            result = SystemResultFromDeviceResult(dev.Read16bitRealtime(1, add, dat));

            if (result == SystemResult.Success)
            {
                data = dat[0];
            }

            dev.Close();

            logsystemresult(result);

            return result;
        }

        public override SystemResult GetRealtimeValue(ushort address, byte nbytes, out uint data)
        {
            data = 0;

            SystemResult result;

            // Reads are done only on even word addresses. An odd address is moved down one byte
            // and the result is shifted right by 8 later on. For example, address 0x0101 is read
            // from 0x0100.
            bool rightshift = false;
            if (address % 2 != 0)
            {
                address--;
                rightshift = true;
            }

            ushort msw = 0;
            ushort lsw = 0;

            result = Get16bitRealtime(address, out lsw);

            if (result != SystemResult.Success)
            {
                return result;
            }

            // For more than 2 bytes, or 2 bytes from an odd address, the next word supplies the
            // upper 16 bits. For example, lsw 0x1234 and msw 0x5678 give 0x56781234, or 0x00567812
            // when shifted.
            if (nbytes > 2 || (rightshift && nbytes > 1))
            {
                // The second word comes from the next even address, address + 2.
                result = Get16bitRealtime((ushort)(address + 2), out msw);

                if (result != SystemResult.Success)
                {
                    return result;
                }
            }

            // When msw is not read, it stays 0 and the upper bits are zero. Bytes beyond
            // nbytes are not masked off.
            data = (uint)lsw + ((uint)msw << 16);

            if (rightshift) data = data >> 8;

            // Four bytes from an odd address span three words. For example, for 0x0101 the words
            // at 0x0100, 0x0102 and 0x0104 are read, and the low byte of the third word becomes
            // the top byte of the result.
            if (rightshift && nbytes > 3)
            {
                ushort xw = 0;

                result = Get16bitRealtime((ushort)(address + 4), out xw);

                if (result != SystemResult.Success)
                {
                    return result;
                }

                data |= ((uint)(xw & 0x00FF)) << 24;
            }

            return SystemResult.Success;
        }

        // Operational

        public override bool IsEngineRunning()
        {
            // The method answers false whenever it cannot check the engine: when there is no speed
            // setting, during a realtime session, when the speed address is odd, or when the
            // device cannot be opened.
            if (NoEngineSpeedValue == null) return false;

            // if rt transaction in progress we must return not runnning
            if (Status == SystemStatus.Realtime) return false;         

            if (NoEngineSpeedValue.Address % 2 != 0) return false;

            bool disconnect = false;

            // The device is opened here only when it is not already open, and it is closed
            // afterwards only in that case. A connection opened by someone else stays open.
            USBDevice dev = (USBDevice)GetPrimaryDevice();

            if (!dev.IsOpen)
            {
                disconnect = true;

                if (!dev.Open())
                {
                    return false;
                }
            }

            bool run = false; // fail low = engine off


            ushort[] addr = new ushort[1];
            ushort[] data = new ushort[1];

            addr[0] = NoEngineSpeedValue.Address;

            run = false;

            if (dev.Read16bitRealtime(1, addr, data) == DeviceResult.Success)
            {
                ushort dat = data[0];

                // The engine counts as running when the masked word differs from the target. For
                // example, with mask 0xFFFF and target 0, any nonzero speed word means running. A
                // failed read leaves run false.
                if ((dat & NoEngineSpeedValue.Mask) != NoEngineSpeedValue.Target)
                {
                    run = true;
                }
            }
            if (disconnect)
            {
                dev.Close();
            }

            return run;
        }
    }
}
        #endregion
