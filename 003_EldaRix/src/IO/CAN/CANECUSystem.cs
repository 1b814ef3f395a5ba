/*
 * Drives an ECU over a CAN link through the primary device. It handles code and data erase,
 * reading map data back, writing map data and code, the realtime read loop, high-speed logger
 * segment reads, disk logger file reads, and one-shot queries and settings. Nearly every operation
 * follows the same sequence: get the primary device, open it, apply CANSpeed unless it is Default,
 * send the unlock code if UseSecurityCode is set, do the work, close the device, and log the
 * outcome between logstartmethod and logsystemresult. Bulk transfers cut each range into pieces no
 * larger than the USB interface buffer and report progress through OnProgress. The high-speed
 * paths share CurrentHighSpeedTransfer: they switch to its bit rate for the capture and back to
 * the original rate afterwards, and they retune its InterReadTime between attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EldaRix.IO.USB;
using EldaRix.TextFile.IntelHex;

namespace EldaRix.IO.CAN
{
    /// <summary>
    /// Implementation of ECU communications over CAN hardware.
    /// </summary>
    public class CANECUSystem : ECUSystem
    {
		/// <summary>
		/// Bus rate pushed onto the device after every Open; Default leaves the device's own
		/// setting untouched.
		/// </summary>
		public CANBaudRate CANSpeed;
		/// <summary>
		/// Per-byte factor for the upload timeout in loaddata: it is multiplied by the piece size,
		/// so a 256-byte piece gets 2 * 256 = 512.
		/// </summary>
		public uint UploadBlockByteTimeOut;
		public uint DownloadBlockByteTimeOut;
		public uint DownloadCodeByteTimeOut;

		/// <summary>
		/// Calls Reset after base construction so the CAN-specific fields start from the same
		/// defaults that a later Reset restores.
		/// </summary>
		public CANECUSystem() : base()
        {
            Reset();
        }

		/// <summary>
		/// Restores base state first, then the CAN defaults: no speed override and a factor of 2
		/// for each per-byte timeout.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			CANSpeed = CANBaudRate.Default;
			UploadBlockByteTimeOut = 2;
			DownloadBlockByteTimeOut = 2;
			DownloadCodeByteTimeOut = 2;
		}

		#region Extra Debug Support
		
		/// <summary>
		/// Trace writer for high-speed logger debugging; while it is null, LogDebugWrite writes
		/// nothing.
		/// </summary>
		private StreamWriter m_LogDebugWrite;

		/// <summary>
		/// If creating the file throws, the exception is dropped and the writer keeps its previous
		/// value, so tracing stays in whatever state it was in.
		/// </summary>
		public void StartHighSpeedLoggerDebug(string pathname)
		{
			try
			{
				m_LogDebugWrite = new StreamWriter(pathname);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Flushes before closing so buffered trace lines reach the file, then nulls the writer so
		/// later writes are skipped and a second stop does nothing.
		/// </summary>
		public void StopHighSpeedLoggerDebug()
		{
			if (m_LogDebugWrite != null)
			{
				m_LogDebugWrite.Flush();
				m_LogDebugWrite.Close();
				m_LogDebugWrite = null;
			}
		}

		/// <summary>
		/// Takes a composite format string; the same text goes to the console and to the file, but
		/// only while the trace file is open.
		/// </summary>
		public void LogDebugWrite(string text, params object[] args)
		{
			if (m_LogDebugWrite != null)
			{
				Console.WriteLine(text, args);
				m_LogDebugWrite.WriteLine(text, args);
			}
		}
		#endregion

		/// <summary>
		/// Sets the inter-read gap that loadLoggerSegmentHighSpeed passes to ReadSegmentCapture.
		/// The first call seeds it from the bus rate. Later calls, made after a short or empty
		/// segment read, derive it from the measured data spacing minus one, floored at zero. For
		/// example, an average of 4 gives 3, and an average of 0 gives -1, which is raised to 0.
		/// </summary>
		public void UpdateTimingsForHighSpeedLoggerRead(bool first)
		{
			// A fixed inter-read time, when present, overrides both the seeded and the measured
			// value on every call.
			if (CurrentHighSpeedTransfer.FixedInterReadTime != null)
				CurrentHighSpeedTransfer.InterReadTime = (int)CurrentHighSpeedTransfer.FixedInterReadTime;
			else if (first)
			{
				// Seed values shorten as the bus rate rises; any rate not listed, Default
				// included, starts at 0.
				switch(CurrentHighSpeedTransfer.BitRate)
				{
					case CANBaudRate.At1000kbps:
						CurrentHighSpeedTransfer.InterReadTime = 1;
						break;
					case CANBaudRate.At500kbps:
						CurrentHighSpeedTransfer.InterReadTime = 3;
						break;
					case CANBaudRate.At250kbps:
						CurrentHighSpeedTransfer.InterReadTime = 5;
						break;
					default:
						CurrentHighSpeedTransfer.InterReadTime = 0;
						break;
				}
			}
			else
			{
				// The measured spacing comes from the shared SegmentReadStatistics of the last
				// capture read, so this branch only makes sense after at least one
				// ReadSegmentCapture call.
				CurrentHighSpeedTransfer.InterReadTime = (int)(USBDevice.SegmentReadStatistics.AverageTimeBetweenData - 1);
				if (CurrentHighSpeedTransfer.InterReadTime < 0)
					CurrentHighSpeedTransfer.InterReadTime = 0;
			}
		}

		/// <summary>
		/// Forwards a device progress event to this system's listeners, dropping the device
		/// argument; it is attached only for the length of a single device call.
		/// </summary>
		protected void ecu_NewProgress(Device dev, TransactionType type, TransactionStage stage, double total, double current)
		{
			OnProgress(type, stage, total, current);
		}

		#region External System Functions
		/* Documented in base. */
        protected override SystemResult erasecode()
        {
            // res starts as NoSupport and each branch replaces it, so a single logsystemresult at
            // the end covers every outcome.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN ERASE CODE", EraseCodeCPUMask);

            // A missing primary device gives NoDevice, and a device that will not open gives
            // NoPort; in both cases no erase is sent.
            var dev = (CANDevice)GetPrimaryDevice();
            
            if (dev == null)
                res = SystemResult.NoDevice;
            else
            {
                if (!dev.Open())
                    res = SystemResult.NoPort;
                else
                {
					DeviceResult eres;

					if (CANSpeed != CANBaudRate.Default)
						dev.CANSpeed = CANSpeed;

					// A failed unlock only logs a warning; the erase is still attempted and its
					// own result decides the outcome.
					if (UseSecurityCode)
					{
						eres = dev.SendUnlockCode(SecurityCode);
						if (eres != DeviceResult.Success)
							CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", eres.ToString()));
					}
					
					// The handler is attached just before the long device call and removed right
					// after it, so progress events reach listeners only during the erase and the
					// handler is not stacked up by repeated calls.
					dev.NewProgress += ecu_NewProgress;
					eres = dev.EraseCode(EraseCodeCPUMask);
                    res = SystemResultFromDeviceResult(eres);
					dev.NewProgress -= ecu_NewProgress;

                    dev.Close();
                }
            }
			logsystemresult(res);

            return res;
        }

        /* Documented in base. */
        protected override SystemResult erasedata()
        {
            var res = SystemResult.NoSupport;
			logstartmethod("CAN ERASE DATA");

            var dev = (CANDevice)GetPrimaryDevice();
            
            if (dev == null)
                res = SystemResult.NoDevice;
            else
            {
                if (!dev.Open())
                    res = SystemResult.NoPort;
                else
                {
					DeviceResult eres;

					if (CANSpeed != CANBaudRate.Default)
						dev.CANSpeed = CANSpeed;

					if (UseSecurityCode)
					{
						eres = dev.SendUnlockCode(SecurityCode);
						if (eres != DeviceResult.Success)
							CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", eres.ToString()));
					}

					dev.NewProgress += ecu_NewProgress;
					// The data erase is sent as a generic ECU function with code 11 and command
					// "G", through the same call that sendcommand uses.
					eres = dev.ECUFunction(11, "G");
					res = SystemResultFromDeviceResult(eres);
					dev.NewProgress -= ecu_NewProgress;
					
					dev.Close();
                }
            }
			logsystemresult(res);

            return res;
        }

        /* Documented in base. */
        protected override SystemResult loaddata()
        {
            // Reads every range in LoadDataList back from the ECU into the range's own buffer,
            // piece by piece, retrying a failed piece once across the whole transfer.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN LOAD DATA");

			LinkedListNode<AddressRange> node;
			AddressRange range;
			uint totalbytes = 0;

			// The byte total drives the progress scale and lets an empty list be rejected before
			// the device is opened.
			node = LoadDataList.First;
			while (node != null) {
				totalbytes += (uint)node.Value.Length;
				node = node.Next;
			}

			// No device has been opened yet, so commonerror gets a null device here.
			if (totalbytes == 0)
				return commonerror(SystemResult.InvalidParameters, out res, null, "No bytes to load?");

			uint blocksize;
			string data = string.Format("Total number of bytes to load: {0} in {1} maps", totalbytes, LoadDataList.Count);
			CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, data);
			DeviceResult devres;
			ushort address, readbytes;
			uint blockleft, count;
			byte[] buffer;
			DataClass classtype;
			byte segment;
			int failures;

            // The MBECANDevice cast is needed for the buffer upload and read calls used below.
            var dev = (MBECANDevice)GetPrimaryDevice();
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			if (UseSecurityCode)
			{
				devres = dev.SendUnlockCode(SecurityCode);
				if (devres != DeviceResult.Success)
					CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devres.ToString()));

			}

			// The interface buffer size caps each piece; a size of zero would never shrink
			// blockleft, so it is rejected up front.
			blocksize = dev.GetUSBInterfaceBufferSize();
			if (blocksize == 0)
				return commonerror(SystemResult.InvalidParameters, out res, dev, "USB interface buffer size is zero?");

			buffer = new byte[blocksize];
			count = 0;
			OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalbytes, count);
			node = LoadDataList.First;
			failures = 0;
			while (node != null)
			{
				range = node.Value;

				address = range.GetStartAddress();
				blockleft = (uint)range.Length;
				classtype = range.GetDataClass();
				segment = (byte)range.GetSegment();
                
				// Pieces run at full buffer size until the tail; with a 256-byte buffer a 600-byte
				// range goes as 256, 256, then 88.
				while (blockleft > 0)
				{
					if (blockleft >= blocksize)
						readbytes = (ushort)blocksize;
					else
						readbytes = (ushort)blockleft;

					// Each piece takes two steps: UploadDataBuffer has the ECU place the bytes in
					// the interface buffer, then ReadDataFromUSBInterfaceBuffer copies them into
					// the local buffer.
					devres = dev.UploadDataBuffer(classtype, segment, readbytes, address, UploadBlockByteTimeOut * readbytes);
					if (devres != DeviceResult.Success)
					{
						// The failure count is never reset, so it covers the whole transfer: a
						// second failure anywhere, in either step, aborts. address and blockleft
						// are unchanged, so the same piece is retried on the next turn.
						failures++;
			
						if (failures >= 2)
							return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN UploadDataBuffer operation failed with result {0}. Section size {1}. Class {2}, seg {3:X02}, address {4:X04}.", devres.ToString(), readbytes, classtype.ToString(), segment, address));

						// Wait for .5 second before retry 
						Thread.Sleep(500);

						// The unlock code is sent again after the pause so the retry runs with the
						// ECU unlocked; its result is not checked.
						if (UseSecurityCode)
							dev.SendUnlockCode(SecurityCode);
					}
					else
					{
						devres = dev.ReadDataFromUSBInterfaceBuffer((uint)readbytes, buffer);
						if (devres != DeviceResult.Success)
						{
							failures++;
				
							if (failures >= 2)
								return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN ReadDataFromUSBInterfaceBuffer operation failed with result {0}. Section size {1}. Class {2}, seg {3:X02}, address {4:X04}.", devres.ToString(), readbytes, classtype.ToString(), segment, address));

							// Wait for .5 second before retry 
							Thread.Sleep(500);

							if (UseSecurityCode)
								dev.SendUnlockCode(SecurityCode);
						}
						else
						{
							// Bytes are stored at the current address before it advances, and
							// progress counts only pieces that arrived.
							range.SetDataAtAddress(address, readbytes, buffer);

							address += readbytes;
							blockleft -= readbytes;
							count += readbytes;

							OnProgress(TransactionType.LoadData, TransactionStage.TransferringData, totalbytes, count);
						}
					}
				}
				
				node = node.Next;
			}

			// The device is closed only on this success path; every failure leaves through
			// commonerror, which is given the device.
			dev.Close();

			res = SystemResult.Success;
			logsystemresult(res);

			return res;
        }

        /* Documented in base. */
        protected override SystemResult realtime(bool runonce)
        {
            // Each pass walks RealtimeDataList and packs the address ranges of items due this pass
            // into frames. It reads each frame when full, and any partial frame at the end of the
            // pass. Values are then published, the virtual knob is set and the logger status is
            // polled. The loop repeats until StopTransaction is set, or runs once when runonce is
            // true.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN REALTIME LOOP");

			LinkedListNode<RealtimeData> node;
			LinkedListNode<AddressRange> anode;
			RealtimeData rdata;
			RealtimeFrame frame = null;
			AddressRange range;
			DeviceResult devres;

            var dev = (MBECANDevice)GetPrimaryDevice();
            
            if (dev == null)
                return commonerror(SystemResult.NoDevice, out res, null, "No device?");
            
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			// Cleared at the start so a stale Lost or NewData from an earlier run is not read as
			// the result of this one.
			PendingRealtimeEvent = RealtimeEvent.None;

            while (!StopTransaction)
            {
				node = RealtimeDataList.First;
                frame = null;
				while (node != null && !StopTransaction)
				{
					rdata = node.Value;
					// Clearing the received-byte flags at each item's turn means AllBytesSet later
					// reflects only bytes read during this pass.
					rdata.ResetBytesSet();

					// Skip item if not active
					if (!rdata.Active || !rdata.IsScheduledNow)
					{
						// Skipped items still advance their schedule counter, so an item that is
						// not due this pass moves toward the pass where it is due.
						rdata.NextScheduleLoop();
						node = node.Next;
						continue;
					}

					// An item may span several address ranges; each of them is added to the
					// current frame in turn.
					anode = rdata.Data.First;
					while (anode != null && !StopTransaction)
					{
						range = anode.Value;
						
						// A frame is built lazily from the first range that needs one, taking that
						// range's device, class, segment and start page.
						if (frame == null)
						{
							frame = new RealtimeFrame(47, range.GetDevice(), range.GetDataClass(), range.GetSegment(), range.GetStartPage());
						}

						// When AddToFrame refuses a range, the full frame is read and unpacked and
						// then dropped. anode is not advanced, so the same range is offered to a
						// fresh frame on the next turn.
						if (!frame.AddToFrame(rdata, range, false, 0))
						{
							// The interface lock is held only for the frame exchange itself.
							dev.GetInterface().Lock();
							devres = readframe(frame, dev);
							dev.GetInterface().Release();
							if (devres != DeviceResult.Success)
								return commonerror(SystemResultFromDeviceResult(devres), out res, dev, "Realtime lost with result: " + devres.ToString());

							extractframedata(frame);

							frame = null;
						}
						else
							anode = anode.Next;
					}

					rdata.NextScheduleLoop();
					node = node.Next;
				}

				// Read left over in buffer within this loop
                if (frame != null)
                {
					// A partly filled frame is read before the pass ends so that no item's bytes
					// are carried into the next pass.
					devres = readframe(frame, dev);
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, "Realtime lost with result: " + devres.ToString());

					extractframedata(frame);

					frame = null;
                }

                // Update values
                if (RealtimeUpdateOnEach == false)
                {
					// In batch mode every changed, complete item is published with one shared
					// timestamp after all frames are read. Per-item mode instead publishes in
					// extractframedata as soon as an item is complete.
					DateTime dt = DateTime.Now;
					node = RealtimeDataList.First;
					while (node != null && !StopTransaction)
					{
						if (node.Value.AllBytesSet && node.Value.DataChanged)
						{
							node.Value.Update(dt, false);
							node.Value.ResetBytesSet();
						}
						node = node.Next;
					}

					// Notify new data has been received
					PendingRealtimeEvent = RealtimeEvent.NewData;
					// Single-pass callers get no event; they read PendingRealtimeEvent and
					// LastNewRealtimeData instead.
					LastNewRealtimeData = dt;
					if (!runonce)
						OnNewRealtimeData(dt);
				}

				// The knob value is pushed on every pass; a failure marks realtime as lost and
				// ends the loop with that error.
				if (VirtualKnob != null)
				{
					devres = dev.SetVirtualMappingKnob(VirtualKnob.DecimalValue);
					if (devres != DeviceResult.Success)
					{
						PendingRealtimeEvent = RealtimeEvent.Lost;
						if (!runonce)
							OnRealtimeLost();
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, "CAN Failed to set virtual knob position with result: " + devres.ToString());
					}
				}

				// Check data logger status.
				if (CurrentDataLoggerStatus != null)
				{
					byte log_status;
					uint log_bytesused, log_currentaddress;

					// A failed status poll invalidates the tracked logger status but does not stop
					// the loop.
					devres = dev.GetLoggingSystemStatus(out log_status, out log_bytesused, out log_currentaddress);
					if (devres == DeviceResult.Success)
						CurrentDataLoggerStatus.Update(this, log_status, log_bytesused, log_currentaddress, !runonce);
					else
						CurrentDataLoggerStatus.Invalidate(this, !runonce);
				}

                // With nothing to read, the pass would otherwise spin with no device traffic, so
                // it pauses for 50 ms.
                if (RealtimeDataList.Count == 0)
                    Thread.Sleep(50);

                if (runonce == true)
                    break;
            }
			
			if (dev != null)
				dev.Close();

			// The last-transaction result is set here directly, beside the usual logging.
			m_lasttransactionresult = SystemResult.Success;
			logsystemresult(SystemResult.Success);

            return SystemResult.Success;
        }

		/// <summary>
		/// Makes up to two attempts with a 20 ms pause after each failure, and signals
		/// OnRealtimeLost if both fail. A null or empty frame returns ParametersInvalid without any
		/// device traffic.
		/// </summary>
		protected DeviceResult readframe(RealtimeFrame frame, MBECANDevice dev)
		{
			DeviceResult devres = DeviceResult.ParametersInvalid;

			if (frame == null)
				return devres;

			if (frame.Length == 0)
				return DeviceResult.ParametersInvalid;

			var retries = 2;
			while(retries > 0)
			{
				// The frame supplies the high address byte, the list of low address bytes and the
				// array that receives the values; each attempt allows 500.
				devres = dev.GetRealtimeData(frame.HighAddress, (byte)frame.Length,  frame.Addresses, frame.Data, 500);
				if (devres == DeviceResult.Success)
				{
					break;
				}
				else
				{
					Thread.Sleep(20);
					// The count logged is taken before the decrement, so the two failures report 2
					// and then 1.
					CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("CAN realtime loop failed with result: {0} {1} retries left", devres.ToString(), retries.ToString()));
				}
				retries--;
			}

			// If we did not succeed to read latest status from the CE236 device then we need to invalidate
			// everything we currently have.
			if (devres != DeviceResult.Success)
				OnRealtimeLost();

			return devres;
		}

		/// <summary>
		/// Each mapping entry ties an item to a place in the frame; its bytes are copied from the
		/// frame data at FirstOffset into the item at the entry's address.
		/// </summary>
		protected void extractframedata(RealtimeFrame frame)
		{
			if (frame == null)
				return;

			var rnode = frame.Mapping.First;
			while (rnode != null)
			{
				// In per-item mode an item that just became complete and changed is published at
				// once with its own timestamp, then its flags are cleared.
				rnode.Value.Data.SetDataRange(rnode.Value.Address, frame.Data, rnode.Value.FirstOffset);
				if (RealtimeUpdateOnEach == true && rnode.Value.Data.AllBytesSet && rnode.Value.Data.DataChanged)
				{
					rnode.Value.Data.Update(DateTime.Now, true);
					rnode.Value.Data.ResetBytesSet();
				}

				rnode = rnode.Next;
			}
		}

        /* Documented in base. */
        protected override SystemResult sendcode()
        {
            // Writes every block of CodeBuffer to the ECU, piece by piece, and ends with
            // TerminateCodeDownload. Any failed step aborts at once without a retry.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN SEND CODE");

			LinkedListNode<DataBlock> node;
			DataBlock data;
			// The summed block length drives the progress scale and lets an empty buffer be
			// rejected before the device is opened.
			uint totalbytes = (uint)CodeBuffer.GetSummedLength();

			if (totalbytes == 0)
				return commonerror(SystemResult.InvalidParameters,out res, null, "No code bytes to send?");

			uint blocksize;
			string str = string.Format("Total number of bytes to send: {0}", totalbytes);
			CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, str);
			DeviceResult devres;
			ushort address, segment;
			uint writebytes;
			uint bytesleft, count;
			byte[] buffer;
			uint bufoffset;

            var dev = (MBECANDevice)GetPrimaryDevice();
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			blocksize = dev.GetUSBInterfaceBufferSize();
			if (blocksize == 0)
				return commonerror(SystemResult.InvalidParameters, out res, dev, "USB interface buffer size is zero?");

			buffer = new byte[blocksize];
			count = 0;
			OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalbytes, count);
			node = CodeBuffer.Blocks.First;
			while (node != null)
			{
				data = node.Value;

				bytesleft = (uint)data.Length;
				segment = data.Segment;

				address = data.Address;
				bufoffset = 0;
                
				// Each piece is capped by the interface buffer and by the room left in the current
				// 64 KiB segment, so no piece crosses a segment boundary.
				while (bytesleft > 0)
				{
					writebytes = bytesleft;
					if (writebytes > blocksize)
						writebytes = blocksize;

					// Example: at address 0xFF00 with 1024 bytes left and a 512-byte buffer, the
					// room left is 0x10000 - 0xFF00 = 256, so 256 bytes go now and the rest go
					// from address 0 of the next segment.
					if (writebytes > (0x10000 - address))
						writebytes = (ushort)(0x10000 - address);
					
					// Copies the piece from the block's running offset to the start of the
					// transfer buffer.
					data.CopyData(buffer, writebytes, bufoffset, 0);
					// Like data, code moves in two steps: fill the interface buffer, then have the
					// ECU take it with DownloadCodeBuffer.
					devres = dev.WriteDataToUSBInterfaceBuffer(writebytes, buffer);
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN WriteDataToUSBInterfaceBuffer operation failed with result {0}. Section size {1}. seg {2:X02}, address {3:X04}.", devres.ToString(), writebytes, segment, address));

					// The 16-bit segment is split into its high and low bytes for the device call,
					// with 1500 as the timeout.
					devres = dev.DownloadCodeBuffer((byte)(segment >> 8),(byte)(segment & 0x00ff), (ushort)writebytes, address, 1500);
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN DownloadCodeBuffer operation failed with result {0}. Section size {1}. seg {2:X02}, address {3:X04}.", devres.ToString(), writebytes, segment, address));

					bytesleft -= writebytes;
					// address is 16-bit, so it wraps to 0 exactly when a piece ends on a segment
					// boundary; that wrap is what moves the segment on below.
					address += (ushort)writebytes;
					bufoffset += writebytes;
					count += writebytes;

					OnProgress(TransactionType.SendCode, TransactionStage.TransferringCode, totalbytes, count);

					// If our segment has wrapped then move on to write to the next one
					if (address == 0)
						segment++;
				}

				node = node.Next;
			}

			// The code download is terminated only once, after every block has been sent.
			devres = dev.TerminateCodeDownload();
			if (devres != DeviceResult.Success)
				return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN TerminateCodeDownload operation failed with result {0}.", devres.ToString()));

			dev.Close();

			res = SystemResult.Success;
			logsystemresult(res);

			return res;
        }

        /* Documented in base. */
        protected override SystemResult sendcommand()
        {
            // Runs CurrentFunction on the ECU through ECUFunction, with the same open, speed,
            // unlock and progress handling as the erase calls.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN SEND COMMAND");

			// Without a current function the device is not touched and the call reports
			// InvalidParameters.
			if (CurrentFunction == null)
				res = SystemResult.InvalidParameters;
			else
			{
				var dev = (CANDevice)GetPrimaryDevice();
            
				if (dev == null)
					res = SystemResult.NoDevice;
				else
				{
					if (!dev.Open())
						res = SystemResult.NoPort;
					else
					{
						DeviceResult devres;

						if (CANSpeed != CANBaudRate.Default)
							dev.CANSpeed = CANSpeed;

						if (UseSecurityCode)
						{
							devres = dev.SendUnlockCode(SecurityCode);
							if (devres != DeviceResult.Success)
								CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devres.ToString()));
						}
						
						dev.NewProgress += ecu_NewProgress;
						devres = dev.ECUFunction(CurrentFunction.Code, CurrentFunction.Command);
						res = SystemResultFromDeviceResult(devres);
						dev.NewProgress -= ecu_NewProgress;

						dev.Close();
					}
				}
			}
			logsystemresult(res);

			return res;
        }

        /* Documented in base. */
        protected override SystemResult senddata()
        {
            // Writes every range in SendDataList to the ECU, piece by piece. A data download is
            // terminated whenever the segment changes between ranges and once more at the end.
            var res = SystemResult.NoSupport;
			logstartmethod("CAN SEND DATA");

			LinkedListNode<AddressRange> node;
			AddressRange range;
			uint totalbytes = 0;

			// Calculate total number of bytes to send
			node = SendDataList.First;
			while (node != null) {
				totalbytes += (uint)node.Value.Length;
				node = node.Next;
			}

			if (totalbytes == 0)
				return commonerror(SystemResult.InvalidParameters, out res, null, "No bytes to send?");

			uint blocksize;
			string data = string.Format("Total number of bytes to send: {0} in {1} maps", totalbytes, SendDataList.Count);
			CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, data);
			DeviceResult devres;
			ushort address, writebytes;
			uint blockleft, count;
			byte[] buffer;
			DataClass classtype;
			byte segment, lastsegment;
			bool first;

            var dev = (MBECANDevice)GetPrimaryDevice();
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			if (UseSecurityCode)
			{
				devres = dev.SendUnlockCode(SecurityCode);
				if (devres != DeviceResult.Success)
					CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", devres.ToString()));

			}

			blocksize = dev.GetUSBInterfaceBufferSize();
			if (blocksize == 0)
				return commonerror(SystemResult.InvalidParameters, out res, dev, "USB interface buffer size is zero?");

			buffer = new byte[blocksize];
			count = 0;

			OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalbytes, count);

			// first and lastsegment track segment changes. For ranges in segments 1, 1, 2 there is
			// one TerminateDataDownload before the third range and one after the last.
			first = true;
			lastsegment = 0;
			node = SendDataList.First;
			while (node != null)
			{
				range = node.Value;

				// See if we need a terminate command now if we are sending to new segment
				if (first == false && lastsegment != (byte)range.GetSegment())
				{
					// A failed terminate between segments aborts the transfer before the next
					// range starts.
					devres = dev.TerminateDataDownload();
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN TerminateDataDownload operation failed with result {0}.", devres.ToString()));
				}

				address = range.GetStartAddress();
				blockleft = (uint)range.Length;
				classtype = range.GetDataClass();
				lastsegment = segment = (byte)range.GetSegment();
                
				while (blockleft > 0)
				{
					if (blockleft >= blocksize)
						writebytes = (ushort)blocksize;
					else
						writebytes = (ushort)blockleft;

					// The piece is taken from the range's own buffer at the current address into
					// the start of the transfer buffer.
					range.GetDataAtAddress(address, writebytes, buffer);
					devres = dev.WriteDataToUSBInterfaceBuffer(writebytes, buffer);
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN WriteDataToUSBInterfaceBuffer operation failed with result {0}.", devres.ToString()));

					// After the interface buffer is filled, DownloadDataBuffer has the ECU write
					// the piece at the given class, segment and address, with 1700 as the timeout.
					devres = dev.DownloadDataBuffer(classtype, segment, writebytes, address, 1700);
					if (devres != DeviceResult.Success)
						return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN DownloadDataBuffer operation failed with result {0}.", devres.ToString()));

					address += writebytes;
					blockleft -= writebytes;
					count += writebytes;

					OnProgress(TransactionType.SendData, TransactionStage.TransferringData, totalbytes, count);

					// A 2 ms pause separates consecutive pieces.
					Thread.Sleep(2);
				}
				
				node = node.Next;
				first = false;
			}

		    // Send terminate download command
			devres = dev.TerminateDataDownload();
			if (devres != DeviceResult.Success)
				return commonerror(SystemResultFromDeviceResult(devres), out res, dev, string.Format("CAN TerminateDataDownload operation failed with result {0}.", devres.ToString()));
			
			dev.Close();

			res = SystemResult.Success;
			logsystemresult(res);

			return res;
        }

        /* Documented in base. */
        protected override SystemResult loaddatahighspeed()
        {
			// Reads whole 64 KiB logger segments by capturing CAN frames at the transfer bit rate.
			// The outer loop makes passes over the segments still missing. Within a pass, failed
			// reads are limited, and a pass that completes no segment uses up one of two allowed
			// idle passes.
			USBDevice usbinf;
            var res = SystemResult.NoSupport;
			LinkedList<AddressRange> loadlist;
			LinkedListNode<AddressRange> node, nextnode;

			logstartmethod("CAN LOAD DATA HIGHSPEED");
			
			if (CurrentHighSpeedTransfer == null)
				return commonerror(SystemResult.InvalidParameters, out res, null, "No properties specified.");

			// Check that everything we are to load is segment sized and aligned
			// Fail if not.
			// Also pre-calculate total number of bytes to load.
			int nbbytestotal = 0;
			// Works on a copy of the list so finished segments can be removed without changing
			// LoadDataList.
			loadlist = new LinkedList<AddressRange>();
			node = LoadDataList.First;
			while (node != null)
			{
				// Only whole segments are accepted: length 0x10000 starting at address 0. Anything
				// else rejects the whole request.
				if (node.Value.Length != 0x10000 || node.Value.GetStartAddress() != 0)
					return commonerror(SystemResult.InvalidParameters, out res, null, "One of the blocks to load was not a segment.");

				loadlist.AddLast(node.Value);

				nbbytestotal += 0x10000;

				node = node.Next;
			}
			if (nbbytestotal == 0)
				return commonerror(SystemResult.InvalidParameters, out res, null, "No bytes to load?");

			string data = string.Format("Total number of bytes to load: {0} ({1} segments)", nbbytestotal, LoadDataList.Count);
			CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, data);
			DeviceResult res1;
			CANBaudRate originalspeed;
			uint blocksize;
			int loopcount, segcount, bytesleft, bytesread, cursorread;

            var dev = (MBECANDevice)GetPrimaryDevice();
			usbinf = dev.GetInterface();
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Note original CAN Bus speed
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			// The rate in use before the transfer is remembered, with Default taken as 500 kbps;
			// it decides whether a rate switch is needed and what to switch back to.
			originalspeed = dev.CANSpeed;
			if (originalspeed == CANBaudRate.Default)
				originalspeed = CANBaudRate.At500kbps;

			if (UseSecurityCode)
			{
				res1 = dev.SendUnlockCode(SecurityCode);
				if (res1 != DeviceResult.Success)
					CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", res1.ToString()));

			}

			blocksize = dev.GetUSBInterfaceBufferSize();
			if (blocksize == 0)
				return commonerror(SystemResult.InvalidParameters, out res, dev, "USB interface buffer size is zero?");

			// loopcount is spent only by passes that complete no segment. For example, with 3
			// segments, a pass reading 2 keeps loopcount at 2, then two passes reading none bring
			// it to 0 and end the transfer.
			loopcount = 2;
			cursorread = 0;
			UpdateTimingsForHighSpeedLoggerRead(true);

			while (loopcount > 0 && loadlist.Count > 0)
			{
				LogDebugWrite("------- START OF LOOP ----------\n");

				int loListCount = loadlist.Count;
				
				OnProgress(TransactionType.LoadDataHighSpeed, TransactionStage.TransferringData, nbbytestotal, cursorread);
				// The rate switch and capture start are repeated on every pass, and their results
				// are not checked.
				gotoHighSpeedLoggerRate(dev, originalspeed);
				enableSegmentCaptureMode(dev);
					
				// Storage for the buffer on the CE device.
				segcount = 2;

				// Go around all items on the segment
				node = loadlist.First;

				// segcount allows two failed segment reads per pass before the pass ends;
				// successful reads do not use it up.
				while (node != null && segcount > 0)
				{
					// The next node must be taken before Remove, because a removed LinkedListNode
					// no longer links to its neighbour.
					nextnode = node.Next; // Do this first to swallow breaks in while loop.

					// Each segment request is preceded by a 200 ms pause.
					System.Threading.Thread.Sleep(200);

					res1 = loadLoggerSegmentHighSpeed(dev, usbinf, node.Value, out bytesread);
					res = SystemResultFromDeviceResult(res1);

					LogDebugWrite("Bytes read = {0}", bytesread);

					// Only a full 0x10000-byte read completes a segment. A partial or empty read
					// retunes the inter-read time, waits six seconds and leaves the segment in the
					// list for a later pass.
					if (bytesread == 0x10000)
					{
						loadlist.Remove(node);
						cursorread += 0x10000;
						LogDebugWrite("DONE.\n");
					}
					else if (bytesread == 0)
					{
						LogDebugWrite("NO BYTES READ.\n");									
						UpdateTimingsForHighSpeedLoggerRead(false);
						LogDebugWrite("Using inter-read time of {0} ms from avg. read time {1} ms.", CurrentHighSpeedTransfer.InterReadTime, USBDevice.SegmentReadStatistics.AverageTimeBetweenReads);
						segcount--;

						Thread.Sleep(6000);
					}
					else
					{
						LogDebugWrite("NOT ENOUGH BYTES READ.\n");
						UpdateTimingsForHighSpeedLoggerRead(false);
						LogDebugWrite("Using inter-read time of {0} ms from avg. read time {1} ms.", CurrentHighSpeedTransfer.InterReadTime, USBDevice.SegmentReadStatistics.AverageTimeBetweenReads);
						segcount--;

						Thread.Sleep(6000);
					}

					OnProgress(TransactionType.LoadDataHighSpeed, TransactionStage.TransferringData, nbbytestotal, cursorread);

					node = nextnode;
				}

				// Teardown order: stop the capture, stop CAN channel 0, pause, then set the
				// interface to the transfer rate so gotoOriginalSystemRate starts from a known
				// interface state.
				disableSegmentCaptureMode(dev);
					
				usbinf.StopCAN(0);

				System.Threading.Thread.Sleep(200);
				usbinf.SetCANBaud(0, CurrentHighSpeedTransfer.BitRate);

				gotoOriginalSystemRate(dev, originalspeed);
				

				// A pass that removed nothing uses up one of the remaining idle passes.
				if (loadlist.Count >= loListCount)
					loopcount--;
			}

			dev.Close();

			// res holds the outcome of the last segment read attempted, not a summary of the whole
			// transfer.
			logsystemresult(res);

			return res;
        }

		/// <summary>
		/// Switches the ECU and the interface to the transfer bit rate, but only when that rate is
		/// set and differs from the original. The result checked is the interface's; on failure the
		/// ECU is sent back to its default rate and the error is returned.
		/// </summary>
		protected SystemResult gotoHighSpeedLoggerRate(MBECANDevice dev, CANBaudRate originalSpeed)
		{
			if (CurrentHighSpeedTransfer.BitRate != CANBaudRate.Default && CurrentHighSpeedTransfer.BitRate != originalSpeed)
			{
                DeviceResult res1 = dev.SetBaudRate(CurrentHighSpeedTransfer.BitRate);
				res1 = dev.SetInterfaceCANBaudRate(CurrentHighSpeedTransfer.BitRate);
				if (res1 != DeviceResult.Success)
				{
					res1 = dev.ReturnToDefaultBaudRate();
					if (res1 != DeviceResult.Success)
						CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to return can device to original baud rate after USB-CAN interface baud change fail. Result: {0}", res1.ToString()));

					LogDebugWrite("Failed to set USB interface baud rate after CAN baud rate change with result {0}.", res1.ToString());
					SystemResult res;
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("USB-CAN interface failed to select baud rate {0} with result: {1}.", CurrentHighSpeedTransfer.ToString(), res1.ToString()));
				}
			}
			return SystemResult.Success;
		}

		/// <summary>
		/// Reverses gotoHighSpeedLoggerRate under the same condition: the ECU returns to its
		/// default rate, then the interface is set to the remembered original rate, whose result
		/// decides success.
		/// </summary>
		protected SystemResult gotoOriginalSystemRate(MBECANDevice dev, CANBaudRate originalSpeed)
		{
			if (CurrentHighSpeedTransfer.BitRate != CANBaudRate.Default && CurrentHighSpeedTransfer.BitRate != originalSpeed)
			{
				DeviceResult res1 = dev.ReturnToDefaultBaudRate();
				res1 = dev.SetInterfaceCANBaudRate(originalSpeed);
				if (res1 != DeviceResult.Success)
				{
					LogDebugWrite("Failed to return USB interface to default baud rate with result {0}.", res1.ToString());
					SystemResult res;
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("USB-CAN interface failed to select baud rate {0} with result: {1}.", originalSpeed.ToString(), res1.ToString()));
				}
			}
			return SystemResult.Success;
		}

		/// <summary>
		/// Captures standard received frames carrying the transfer's CAN message id into the
		/// interface buffer.
		/// </summary>
		protected DeviceResult enableSegmentCaptureMode(MBECANDevice dev)
		{
			return dev.StartInterfaceCANCapture(CANMessageType.Standard | CANMessageType.Recieve, CurrentHighSpeedTransfer.CANMessageId, 0);
		}

		protected DeviceResult disableSegmentCaptureMode(MBECANDevice dev)
		{
			return dev.StopInterfaceCANCapture();
		}

		/// <summary>
		/// Asks the ECU to stream one logger segment, then collects it from the interface capture.
		/// nread reports how many bytes arrived, so the caller can judge a partial read. The data
		/// is stored in the range only when exactly 0x10000 bytes arrived; a short capture is
		/// discarded.
		/// </summary>
		protected DeviceResult loadLoggerSegmentHighSpeed(MBECANDevice dev, USBDevice usb, AddressRange range, out int nread)
		{
			nread = 0;

			// The segment number comes from the range; the final argument is 1.
			DeviceResult res1 = dev.StartHighSpeedUpload(DataClass.Logger, range.GetSegment(), 1);
			LogDebugWrite("Segment 0x{0:X04}", range.GetSegment());

			if (res1 != DeviceResult.Success)
			{
				LogDebugWrite("Failed Start High Speed Upload with result {0}.", res1.ToString());
				return res1;
			}
			
			byte[] buffer;
			// The capture read uses the tuned InterReadTime, so the timing set by
			// UpdateTimingsForHighSpeedLoggerRead applies here.
			res1 = usb.ReadSegmentCapture(out buffer, 8.5, 400, CurrentHighSpeedTransfer.InterReadTime);
			if (buffer != null)
			{
				nread = buffer.Length;
				if (nread == 0x10000)
				{
					range.SetDataAtIndex(0, 0x10000, buffer);
				}
			}
			else
				LogDebugWrite("Failed Read Segment Capture with result {0}.", res1.ToString());

			LogDebugWrite(USBDevice.SegmentReadStatistics.ToString());

			return res1;
		}

		/// <summary>
		/// Needs CurrentHighSpeedTransfer to be disk logger file properties; a test-only request
		/// runs the read-only probe instead of the full file transfer.
		/// </summary>
		protected override SystemResult loaddiskloggerfile()
		{
			SystemResult ret = SystemResult.NoSupport;
			DiskLoggerFileReadProperties p;

			p = CurrentHighSpeedTransfer as DiskLoggerFileReadProperties;
			if (p == null)
				return commonerror(SystemResult.InvalidParameters, out ret, null, "No properties specified.");

			if (p.IsTestOnly)
				return testloaddiskloggerfile(p);

			return doloaddiskloggerfile(p);
		}

		/// <summary>
		/// Streams one disk logger file from the ECU into a local file through the interface's CAN
		/// capture, at the transfer bit rate if one is set. Up to three read failures are
		/// tolerated, each one restarting the file read. The outcome is decided by how many of the
		/// expected 0x10000 bytes arrived.
		/// </summary>
		protected SystemResult doloaddiskloggerfile(DiskLoggerFileReadProperties props)
		{
			USBDevice usbinf;
			CANBaudRate originalspeed;
            SystemResult res = SystemResult.NoSupport;
			BinaryWriter sw = null;

			logstartmethod("CAN DISK LOGGER FILE READ");

			try
			{
				// The output file is created before the device is touched, so a bad path fails
				// without any bus traffic; each early exit after this closes the writer.
				sw = new BinaryWriter(File.Create(props.FilePath));
			}
			catch (Exception ex)
			{
				return commonerror(SystemResult.InvalidParameters, out res, null, string.Format("Failed to create output file with exception {0}", ex.ToString()));
			}

            var dev = (MBECANDevice)GetPrimaryDevice();
            usbinf = dev.GetInterface();
			if (!dev.Open())
			{
				sw.Close();
				return commonerror(SystemResult.NoPort, out res, null, "No port?");
			}

			// Note original CAN Bus speed
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			// Default is taken as 500 kbps here too, both for the switch decision and for the
			// final restore.
			originalspeed = dev.CANSpeed;
			if (originalspeed == CANBaudRate.Default)
				originalspeed = CANBaudRate.At500kbps;

			if (UseSecurityCode)
			{
				DeviceResult eres = dev.SendUnlockCode(SecurityCode);
				if (eres != DeviceResult.Success)
					CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to unlock ECU with result: {0}", eres.ToString()));
			}

			uint blocksize = dev.GetUSBInterfaceBufferSize();
			if (blocksize == 0)
			{
				sw.Close();
				return commonerror(SystemResult.InvalidParameters, out res, dev, "USB interface buffer size is zero?");
			}

			// Change CAN speed setting if a fast high speed mode has been chosen.
			if (CurrentHighSpeedTransfer.BitRate != CANBaudRate.Default && CurrentHighSpeedTransfer.BitRate != originalspeed)
			{
				// Unlike gotoHighSpeedLoggerRate, the ECU rate change is checked on its own; a
				// failure there returns before the interface is changed.
				DeviceResult res1 = dev.SetBaudRate(CurrentHighSpeedTransfer.BitRate);
				if (res1 != DeviceResult.Success)
				{
					sw.Close();
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("CAN device failed to select baud rate {0} with result: {1}.", CurrentHighSpeedTransfer.ToString(), res1.ToString()));
				}

				res1 = dev.SetInterfaceCANBaudRate(CurrentHighSpeedTransfer.BitRate);
				if (res1 != DeviceResult.Success)
				{

					res1 = dev.ReturnToDefaultBaudRate();
					if (res1 != DeviceResult.Success)
						CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsWarning, string.Format("Failed to return can device to original baud rate after USB-CAN interface baud change fail. Result: {0}", res1.ToString()));

					sw.Close();
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("USB-CAN interface failed to select baud rate {0} with result: {1}.", CurrentHighSpeedTransfer.ToString(), res1.ToString()));
				}
			}

			// Reset read pointer to start of capture
			usbinf.SetBufferPointer(0);

			// Handle inter-read time (Seems to need to be 4ms+ at full speed but can be shorter at lower speeds!)
			var inter_read_time = props.InterReadDelay;

			// Start transfer process
			var read = 0x10000;
			// The capture is started before the file read is requested, so frames from the start
			// of the file land in the interface buffer.
			DeviceResult res2 = dev.StartInterfaceCANCapture(CANMessageType.Standard | CANMessageType.Recieve, CurrentHighSpeedTransfer.CANMessageId, 0);

			if (res2 == DeviceResult.Success)
			{
				// Progress is scaled to a fixed 0x10000 bytes, the amount read counts down from.
				OnProgress(TransactionType.LoadDataHighSpeed, TransactionStage.TransferringData, 0x10000, 0);
				
				// Start file transfer
				res2 = dev.StartDiskLoggerFileRead(props.FileNumber);
				if (res2 != DeviceResult.Success)
				{
					sw.Close();
					commonerror(SystemResultFromDeviceResult(res2), out res, dev, string.Format("Failed to start file upload with result {0}", res2.ToString()));
				}
				else
				{
					int err = 0;
					// Each error cancels and restarts the file read. read is not reset and data
					// already written stays in the output file, so a restart continues the count.
					// A third error, or a failed restart, ends the loop.
					while (read > 0 && err < 3)
					{
						// Inter_read_time is the time allowed between reads before sizeable error raised.
						byte[] data;
						// A short 40 is passed here, where the segment path passes 400; the
						// inter-read time comes from the properties.
						res2 = usbinf.ReadSegmentCapture(out data, 8.5, 40, inter_read_time);
						int dataread = 0;
						if (data != null)
							dataread = data.Length;

						// A failed call and an empty result are treated alike.
						if (res2 != DeviceResult.Success || dataread == 0)
						{
							err++;
							Console.WriteLine("{0} NERR", err);
							dev.CancelDiskLoggerFileRead();

							// A failed restart closes the writer and records the error, then the
							// break below leaves the loop.
							res2 = dev.StartDiskLoggerFileRead(props.FileNumber);
							if (res2 != DeviceResult.Success)
							{
								sw.Close();
								commonerror(SystemResultFromDeviceResult(res2), out res, dev, string.Format("Failed to start file upload with result {0}", res2.ToString()));
							}
							else
							{
								continue;
							}

							break;
						}
						// Data is written in the order it arrives, and read counts down by each
						// chunk's length.
						sw.Write(data);
						read -= dataread;

						OnProgress(TransactionType.LoadDataHighSpeed, TransactionStage.TransferringData, 0x10000, 0x10000 - read);
					}
				}
			}
			else
			{
				commonerror(SystemResultFromDeviceResult(res2), out res, null, string.Format("USB-CAN interface failed to start can message capture with result {0}.", res2.ToString()));
			}

			// The final result is taken from the remaining count and replaces any result recorded
			// earlier. For example, 0x8000 of 0x10000 received leaves read at 0x8000 and gives
			// MissingData; nothing received gives NoResponse.
			if (read == 0)
				res = SystemResult.Success;
			else if (read == 0x10000)
				res = SystemResult.NoResponse;
			else
				res = SystemResult.MissingData;

			// Close file
			sw.Close();

			// The capture is stopped and the buffer pointer rewound so the interface is left ready
			// for a later capture.
			dev.StopInterfaceCANCapture();

			usbinf.SetBufferPointer(0);

			// Return to original CAN speed from high speed mode.
			if (CurrentHighSpeedTransfer.BitRate != CANBaudRate.Default && CurrentHighSpeedTransfer.BitRate != originalspeed)
			{
				// Restoring the rate mirrors the switch; a failure at either step returns that
				// error in place of the transfer result.
				DeviceResult res1 = dev.ReturnToDefaultBaudRate();
				if (res1 != DeviceResult.Success)
				{
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("CAN device failed to return to original baud rate with result: {0}.", res1.ToString()));
				}
				res1 = dev.SetInterfaceCANBaudRate(originalspeed);
				if (res1 != DeviceResult.Success)
				{
					return commonerror(SystemResultFromDeviceResult(res1), out res, dev, string.Format("USB-CAN interface failed to select baud rate {0} with result: {1}.", originalspeed.ToString(), res1.ToString()));
				}
			}

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/// <summary>
		/// Opens the device, rewinds the capture buffer and does one capture read with a zero
		/// inter-read time. It reports Cancelled whenever the device opened.
		/// </summary>
		protected SystemResult testloaddiskloggerfile(DiskLoggerFileReadProperties props)
		{
			USBDevice usbinf;
			SystemResult res = SystemResult.Cancelled;

			logstartmethod("TEST CAN DISK LOGGER FILE READ");

			var dev = (MBECANDevice)GetPrimaryDevice();
			usbinf = dev.GetInterface();
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			usbinf.SetBufferPointer(0);
			byte[] data;
			// Both the read result and the captured data are discarded.
			usbinf.ReadSegmentCapture(out data, 8.5, 40, 0);

			dev.Close();
		
			logsystemresult(res);

			return res;
		}

		#endregion External System Functions

		#region External Other Functions
		/// <summary>
		/// Reads the two bytes of NoEngineSpeedValue and reports running when the masked value
		/// differs from its target. It returns false without a configured value, while Status is
		/// Realtime, when the device cannot be opened, or when the read fails.
		/// </summary>
		public override bool IsEngineRunning()
		{
			if (NoEngineSpeedValue == null)
				return false;

			if (Status == SystemStatus.Realtime)
				return false;

			bool wasclosed = false;

			var dev = (MBECANDevice)GetPrimaryDevice();
			// The device is opened only if it was closed, and closed again only in that case, so a
			// caller's open session is left open.
			if (!dev.IsOpen)
			{
				wasclosed = true;

				if (!dev.Open())
					return false;
			}

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			bool isrunning;
			byte[] address_list = new byte[2];
			byte[] data = new byte[2];
			// The address is split into a high byte and two consecutive low bytes; for example
			// 0x12FE reads low bytes 0xFE and 0xFF in high byte 0x12.
			address_list[0] = (byte)(NoEngineSpeedValue.Address & 0x00ff);
			address_list[1] = (byte)(address_list[0] + 1);

			isrunning = false;
			if (dev.GetRealtimeData((byte)(NoEngineSpeedValue.Address >> 8), 2, address_list, data, 200) == DeviceResult.Success)
			{
				// The two bytes are read little-endian, so {0x34, 0x12} gives 0x1234 before
				// masking.
				ushort realdata = (ushort)(data[0] | (data[1] << 8));

				if ((realdata & NoEngineSpeedValue.Mask) != NoEngineSpeedValue.Target)
					isrunning = true;
			}

			if (wasclosed)
				dev.Close();

			return isrunning;
		}

		/// <summary>
		/// Reports true only when the system is Ready, the ECU accepts a high-speed upload cancel,
		/// and the interface reports high-speed support. Like IsEngineRunning, it opens and closes
		/// the device only if it found it closed.
		/// </summary>
		public bool IsHighSpeedTransferSupported()
		{
			bool supported = false;

			if (Status != SystemStatus.Ready)
				return false;

			bool wasclosed = false;

			var dev = (MBECANDevice)GetPrimaryDevice();
			if (!dev.IsOpen)
			{
				wasclosed = true;

				if (!dev.Open())
					return false;
			}

			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			DeviceResult res;
			// A successful cancel serves as the probe that the ECU accepts high-speed commands; on
			// failure the identifier is read and its result discarded.
			res = dev.CancelHighSpeedUpload();
			if (res == DeviceResult.Success)
			{
				if (dev.GetInterface().HasHighSpeedTransferSupport())
					supported = true;
			}
			else
			{
				string s;
				dev.GetIdentifier(out s);
			}

			if (wasclosed)
				dev.Close();

			return supported;
		}

		/* Documented in base. */
		public override SystemResult GetIdentifier(out string id)
        {
			// Returns SystemBusy unless the system is Ready, so queries do not overlap a running
			// transaction.
			id = null;
            SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET IDENT");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

            var dev = (CANDevice)GetPrimaryDevice();
            
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			((MBECANDevice)dev).GetInterface().Lock();
			// The interface lock is held only for the identifier exchange; the cast reaches the
			// lock, which only the MBECANDevice type exposes.
			res = SystemResultFromDeviceResult(dev.GetIdentifier(out id));
			((MBECANDevice)dev).GetInterface().Release();

			dev.Close();
			
            logsystemresult(res);

            return res;
        }

		/* Documented in base. */
		public override SystemResult GetSerialNumber(out string serial)
		{
			// Same pattern as GetIdentifier; serial stays null unless the device fills it.
			serial = null;
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET SERIAL NUM");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			((MBECANDevice)dev).GetInterface().Lock();
			res = SystemResultFromDeviceResult(dev.GetSerialNumber(out serial));
			((MBECANDevice)dev).GetInterface().Release();

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult GetBootBlockIdentifier(out string id)
		{
			// Same pattern as GetIdentifier, reading the boot block identifier.
			id = null;
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET BOOT ID");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			((MBECANDevice)dev).GetInterface().Lock();
			res = SystemResultFromDeviceResult(dev.GetBootBlockIdentifier(out id));
			((MBECANDevice)dev).GetInterface().Release();

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult GetBillOfMaterialsNumber(out string bom)
        {
			// Same pattern as GetIdentifier, reading the bill of materials number.
			bom = null;
            SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET BOM");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

            var dev = (CANDevice)GetPrimaryDevice();
            
			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			((MBECANDevice)dev).GetInterface().Lock();
			res = SystemResultFromDeviceResult(dev.GetBillOfMaterialsNumber(out bom));
			((MBECANDevice)dev).GetInterface().Release();

			dev.Close();
			
            logsystemresult(res);

            return res;
        }

		/* Documented in base. */
		public override SystemResult SetSerialNumber(string serial)
		{
			// The setters follow the same open, speed and close sequence as the getters, but
			// without the interface lock.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN SET SERIAL (STR)");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			// The string and integer overloads differ only in which device overload they call.
			res = SystemResultFromDeviceResult(dev.SetSerialNumber(serial));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult SetSerialNumber(uint serial)
		{
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN SET SERIAL (INT)");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.SetSerialNumber(serial));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult SetBillOfMaterialsNumber(string bom)
		{
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN SET BOM");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.SetBillOfMaterialsNumber(bom));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult SetRealtimeClock(ushort year, byte month, byte day, byte hour, byte minute, byte second, ushort millisecond)
		{
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN SET RTC");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.SetRealtimeClock(year, month, day, hour, minute, second, millisecond));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult SendCommandDirect(ushort specialcode, byte proceedcode, string commandstring, byte confirmcode, uint timeout)
		{
			// Sends the command through ECUFunction with specialcode as the function code, the
			// same call that sendcommand uses, but with no unlock or progress handling.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN SEND CMD DIRECT");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			// Note - we do not use timeout and interdata delay!
			res = SystemResultFromDeviceResult(dev.ECUFunction(specialcode, commandstring));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult SetSecurityCode(string code)
		{
			// Setting, reading and sending lock codes are not supported over CAN; unlocking
			// happens only through SendUnlockCode on the device when UseSecurityCode is set.
			return SystemResult.NoSupport;
		}

		/* Documented in base. */
		public override SystemResult GetSecurityCode(out string code)
		{
			code = null;
			return SystemResult.NoSupport;
		}

		/* Documented in base. */
		public override SystemResult SendLockCode(string code)
		{
			return SystemResult.NoSupport;
		}

		/* Documented in base. */
		public override SystemResult Get16bitRealtime(ushort address, out ushort data)
		{
			// Reads two consecutive bytes in one realtime request and combines them little-endian;
			// data stays 0 unless the read succeeds.
			data = 0;
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET 16BIT REALTIME");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			byte high = (byte)(address >> 8);
			// The high byte selects the page, and the two low bytes are the address and the
			// address plus one.
			byte[] addresslist = new byte[2] { (byte)(address & 0x00ff), (byte)((address & 0x00ff)+1)};
			byte[] datalist = new byte[2];

			res = SystemResultFromDeviceResult(dev.GetRealtimeData(high, 0x02, addresslist, datalist, 500));
            
			// Example: a reply of {0x34, 0x12} gives 0x1234.
			if (res == SystemResult.Success)
				data = (ushort)(datalist[0] + (datalist[1] << 8));
        
			dev.Close();

			logsystemresult(res);

			return res;

		}

		/* Documented in base. */
		public override SystemResult GetRealtimeValue(ushort address, byte nbytes, out uint data)
		{
			// Reads 1 to 4 consecutive bytes and combines them little-endian into data, which
			// stays 0 on failure.
			data = 0;
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN GET REALTIME VAL");

			// Bad sizes are rejected before logging or device access, so these returns skip
			// logsystemresult.
			if (nbytes == 0 || nbytes > 4)
				return SystemResult.InvalidParameters;

			// Rejects a span that wraps past 0xFFFF: 0xFFFE + 4 = 0x10002, which truncates to
			// 0x0002 and is below 0xFFFE.
			if ((ushort)(address + nbytes) < address)
				return SystemResult.InvalidParameters;

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			byte high = (byte)(address >> 8);
			byte loaddr = (byte)(address & 0x00ff);
			byte[] addrs = new byte[nbytes];
			byte[] data_reply = new byte[nbytes];

			int n;
			// Each requested low byte is one past the last, all within the same high byte.
			for (n = 0 ; n < nbytes ; n++)
				addrs[n] = loaddr++;

			res = SystemResultFromDeviceResult(dev.GetRealtimeData(high, nbytes, addrs, data_reply, 500));
            
			if (res == SystemResult.Success)
			{
				data = 0;
				// Byte n is shifted by 8n bits, so {0x78, 0x56, 0x34, 0x12} gives 0x12345678.
				for (n = 0; n < nbytes; n++)
					data = data + ((uint)data_reply[n] << (n * 8));
			}

			dev.Close();

			logsystemresult(res);

			return res;

		}

		/* Documented in base. */
		public override SystemResult GetDataLoggerProperties(out byte type, out uint capacity, out byte channels, out byte conditions, out byte parameter1, out byte parameter2, out ushort headersize)
		{
			SystemResult res = SystemResult.NoSupport;
			// The base call assigns every out parameter first, so the early busy and port returns
			// still hand back values.
			base.GetDataLoggerProperties(out type, out capacity, out channels, out conditions, out parameter1, out parameter2, out headersize);
			logstartmethod("CAN GET DATA LOG PROPS");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.GetDataLoggerProperties(out type, out capacity, out channels, out conditions, out parameter1, out parameter2, out headersize));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult GetLoggingSystemStatus(out byte status, out uint bytesused, out uint currentaddress)
		{
			SystemResult res = SystemResult.NoSupport;
			// As in GetDataLoggerProperties, the base call fills the outs before any early return.
			base.GetLoggingSystemStatus(out status, out bytesused, out currentaddress);

			logstartmethod("CAN GET LOG SYS STAT");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.GetLoggingSystemStatus(out status, out bytesused, out currentaddress));

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult StartLogging()
		{
			// Logging control calls share one pattern: a Ready check, open, speed, a single device
			// call whose result is mapped, then close.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN START LOG");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.StartLogging());

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult StopLogging()
		{
			// Same pattern as StartLogging.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN STOP LOG");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.StopLogging());

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult ClearLogging()
		{
			// Same pattern as StartLogging.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN CLEAR LOG");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.ClearLogging());

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult UnlockProtectedData()
		{
			// Same pattern as StartLogging, applied to protected data.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN UNLOCK PROTECT DATA");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.UnlockProtectedData());

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/* Documented in base. */
		public override SystemResult LockProtectedData()
		{
			// Same pattern as UnlockProtectedData.
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN LOCK PROTECT DATA");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.LockProtectedData());

			dev.Close();

			logsystemresult(res);

			return res;
		}

		/// <summary>
		/// The device fills the caller's header array for file nfile; how much it fills is set by
		/// the device call.
		/// </summary>
		public override SystemResult ReadDiskLoggerFileHeader(uint nfile, byte[] header)
		{
			SystemResult res = SystemResult.NoSupport;
			logstartmethod("CAN READ DISK LOGGER HEAD");

			if (Status != SystemStatus.Ready)
				return commonerror(SystemResult.SystemBusy, out res, null);

			var dev = (CANDevice)GetPrimaryDevice();

			if (!dev.Open())
				return commonerror(SystemResult.NoPort, out res, null, "No port?");

			// Change CAN speed to requested one
			if (CANSpeed != CANBaudRate.Default)
				dev.CANSpeed = CANSpeed;

			res = SystemResultFromDeviceResult(dev.ReadDiskLoggerFileHeader(nfile, header));

			dev.Close();

			logsystemresult(res);

			return res;
		}
		#endregion
	}
}
