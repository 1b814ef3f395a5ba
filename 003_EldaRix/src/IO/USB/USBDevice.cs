/*
 * Implements an abstract USB device that talks to its hardware through 64-byte request/response
 * blocks. Each operation builds a block with FormatRENTEVANRequest, which puts the class byte and
 * function byte first and then packs the arguments big-endian. It holds the Interlock mutex while
 * RENTEVANTransaction sends the block, then maps response byte 0 to a DeviceResult and reads any
 * payload from byte 1 onward. The I/O itself goes through the abstract Transaction, so a subclass
 * owns the port and sets PortHandle. Higher-level helpers chain these calls: block buffer
 * transfers in 61-byte pieces, progress polling, timed segment capture with shared static
 * statistics, and CAN search slots that add MBECANDevice children to SubDevices. A static SetupAPI
 * scan reports installed driver details, and AssignUSBDeviceFunction needs SupportedClasses, which
 * only GetSupportedClasses fills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using EldaRix;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.Win32;

namespace EldaRix.IO.USB
{
    //--------------------------------------------------------------------------------
    //  USBDevice
	public abstract class USBDevice : Device
	{
		//===============================================================================
        public USBDevice( Device parent ): base( parent )
		{
			// Puts every field into its closed, unconfigured state. Because Reset is virtual, a
			// subclass override also runs here, before the subclass constructor body.
			Reset();
			}
		//===============================================================================
        public int PortHandle32
		{
        // Narrows the handle to 32 bits. IntPtr.ToInt32 throws OverflowException when the value
        // does not fit, which can happen in a 64-bit process.
        get { return PortHandle.ToInt32(); }
		}
		//--------------------------------------------------------------------------------
        //  Reset
        public override void Reset()
		{
			base.Reset();
			ClassGuid = GeneralUSBGuid;
			Path = null;
			// -1 is the closed marker that IsOpen tests for, the same value Win32 uses for
			// INVALID_HANDLE_VALUE.
			PortHandle = (IntPtr)(-1);			
			// With zero slots allocated, the next AllocateSearchForCANDevice call starts at CAN
			// message numbers 1 (transmit) and 2 (receive).
			NumberCANSlotsAllocated = 0;

			// Default bus index 1, which GetFriendlyPortName turns into "USB1".
			BusIndex = 1;
			// 32 bytes hold 256 bits, one per request class. They stay zero until
			// GetSupportedClasses copies the device's answer in.
			SupportedClasses = new byte[32];
			LastUSBCANResult = USBCANResult.Success;
			LastBufferSize = 0;

			// Clears the slot record; only SetupCANMessageSlot fills it again, and only after both
			// CAN messages are set up.
			CANSlotTransmitId = 0;
			CANSlotReceiveId = 0;
			CANSlotPort = 0x00;
			CANSlotTransmitMessageIndex = 0x00;
			CANSlotReceiveMessageIndex = 0x00;
			}
		//--------------------------------------------------------------------------------
        //  Get Friendly Port Name
        public override string GetFriendlyPortName(bool shorten)
		{
			// The shorten flag is ignored. BusIndex 3 gives "USB3" either way.
			return "USB" + BusIndex.ToString();
			}
		//--------------------------------------------------------------------------------
		//  General Purpose Properties
		public Guid ClassGuid;
		/// <summary>
		/// Path is reset to null in Reset and not read anywhere in this class.
		/// </summary>
		public string Path;
		public int BusIndex;
		//--------------------------------------------------------------------------------
		//  API Guids
		public static Guid MBEUSBGuid = new Guid( 0x00873fdf, 0x61a8, 0x11d1, 0xaa, 0x5e, 0x00, 0xc0, 0x4f, 0xb1, 0x72, 0x8b );
		public static Guid GeneralUSBGuid = new Guid( 0xa5dcbf10u, 0x6530, 0x11d2, 0x90, 0x1f, 0x00, 0xc0, 0x4f, 0xb9, 0x51, 0xed );
		public static Guid RENTEVANWinUSBGuid = new Guid( 0x00e554ca, 0x5c6c, 0x441c, 0x88, 0x6f, 0xca, 0x30, 0x21, 0xea, 0x86, 0x48);
		public static Guid RENTEVANAutomotiveClass = new Guid( 0xd4c1d4b9u, 0xad1d, 0x4679, 0x9d, 0xbb, 0x4f, 0xf1, 0x43, 0xdb, 0x3a, 0x34);
		public static Guid MVeUSBDeviceClass = new Guid( 0xa34408d4u, 0x97d1, 0x4c2a, 0xa6, 0x77, 0x59, 0x1a, 0x94, 0xa1, 0xe0, 0xBC );
		//--------------------------------------------------------------------------------
		//  Active USB Driver
		public static Guid ActiveDriver = RENTEVANWinUSBGuid;
		//--------------------------------------------------------------------------------
		//  Methods
		//--------------------------------------------------------------------------------
		//  Get RENTEVAN USB Driver Details
		public class MBEUSBDriverDetails
		{
			/// <summary>
			/// Description is the SPDRP_DEVICEDESC text that matched. InfPath, DriverDate and
			/// DriverVersion are read from the device's driver registry key and stay null if that
			/// key cannot be opened.
			/// </summary>
			public string Description { get; set; }
			public MBEUSBDriverInstallState InstallState { get; set; }
			public string InfPath { get; set; }
			public string DriverDate { get; set; }
			public string DriverVersion { get; set; }
			//--------------------------------------
			public MBEUSBDriverDetails(){
				// Starts as Unknown, so a record whose install-state property cannot be read
				// reports -1.
				InstallState = MBEUSBDriverInstallState.Unknown;
				}
			}
		/// <summary>
		/// The cast from the SPDRP_INSTALL_STATE value relies on 0 to 3 matching the numbers
		/// Windows stores for that property. -1 is only a local marker meaning the state was never
		/// read.
		/// </summary>
		public enum MBEUSBDriverInstallState
			{
			Unknown = -1,
			Installed = 0,
			NeedsReinstall = 1,
			FailedInstall = 2,
			PendingInstall = 3
			}

		/// <summary>
		/// Walks every device on the machine and returns details for the first one whose setup
		/// class is RENTEVANAutomotiveClass or whose description equals one of four fixed strings,
		/// compared case-insensitively. Returns null if the device list cannot be created or
		/// nothing matches.
		/// </summary>
		public static MBEUSBDriverDetails GetMBEUSBDriverDetails()
		{
		// Stays null unless a device matches, so null means "no match", not an error code.
		MBEUSBDriverDetails driver = null;
		uint keytype, bufflen;
		Win32API.SP_DEVINFO_DATA devinfodata;
		// One 512-byte buffer is reused for the description, the install state and all three
		// registry values, so each read overwrites the previous one.
		byte[] buffer = new byte[ 512 ];
		string strdescription;

		// DIGCF_ALLCLASSES together with DIGCF_DEVICEINTERFACE asks SetupAPI for devices of every
		// class, not only one class GUID.
		IntPtr h = Win32API.SetupDiGetClassDevs( IntPtr.Zero, null, IntPtr.Zero, Win32API.DiGetClassFlags.DIGCF_ALLCLASSES | Win32API.DiGetClassFlags.DIGCF_DEVICEINTERFACE );
		// SetupDiGetClassDevs signals failure with INVALID_HANDLE_VALUE (-1). No list exists in
		// that case, so there is nothing to destroy.
		if (h.ToInt32() == -1){
			return null;
			}
		uint index = 0;
		devinfodata = new Win32API.SP_DEVINFO_DATA();
        // SetupAPI requires cbSize to equal the structure size before SetupDiEnumDeviceInfo fills
        // it, or the call fails.
        devinfodata.cbSize = (uint)Marshal.SizeOf( devinfodata );
		// The post-increment asks for index 0, 1, 2 and so on. SetupDiEnumDeviceInfo returns false
		// once the index passes the last device, which ends the scan.
		while (Win32API.SetupDiEnumDeviceInfo( h, index++, ref devinfodata )){
			// Devices without a readable description are skipped entirely, even if their class
			// GUID would match.
			if (Win32API.SetupDiGetDeviceRegistryProperty( h, ref devinfodata, Win32API.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC, out keytype, buffer, (uint)buffer.Length, out bufflen )) {
				// Converts the whole 512-byte buffer with StringUtility.StringFromAscii; where the
				// text ends depends on that helper.
				strdescription = StringUtility.StringFromAscii( buffer, 0, buffer.Length );
				// A device matches on either test: its class GUID, or its description being
				// exactly one of the listed strings.
				bool match = false;
				if (devinfodata.ClassGuid == USBDevice.RENTEVANAutomotiveClass)
					match = true;
				if (String.Compare( "RENTEVAN Systems USB Device", strdescription, true ) == 0)
					match = true;
				if (String.Compare( "USB-CAN Communications Interface (985)", strdescription, true ) == 0)
					match = true;
				if (String.Compare( "Vehicle Control System or Interface", strdescription, true ) == 0)
					match = true;
				if (String.Compare( "Vehicle Control System or Interface Unit", strdescription, true ) == 0)
					match = true;
				// Only the first matching device is reported; both paths inside this block end
				// with break.
				if (match){
					driver = new MBEUSBDriverDetails();
					driver.Description = strdescription;
					//------------------------
					//  Read Driver install state from Device Info
					if (Win32API.SetupDiGetDeviceRegistryProperty( h, ref devinfodata, Win32API.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_INSTALL_STATE, out keytype, buffer, (uint)buffer.Length, out bufflen ))
						driver.InstallState = (USBDevice.MBEUSBDriverInstallState)BitConverter.ToInt32( buffer, 0 );
					//------------------------
					//  Read driver details if OK
					IntPtr pval = Win32API.SetupDiOpenDevRegKey( h, ref devinfodata, Win32API.DICS_FLAG.Global, 0, Win32API.DIREG.Driver, Win32API.RegSAM.Read );
					// A negative handle means the driver key could not be opened. The loop then
					// stops, and the record keeps only its description and install state.
					if (pval.ToInt32() < 0)
						break;
					// Turns the key handle into the UIntPtr that RegQueryValueEx expects, going
					// through a 32-bit value.
					UIntPtr key = new UIntPtr( (uint)pval.ToInt32() );
					// bufflen is both input and output for RegQueryValueEx, which overwrites it
					// with the size returned. It is therefore set back to the full buffer length
					// before each query.
					bufflen = (uint)buffer.Length;
					Win32API.RegQueryValueEx( key, "InfPath", 0, out keytype, buffer, ref bufflen );
					// The value is read as UTF-16 text over all 512 bytes of the shared buffer.
					driver.InfPath = StringUtility.StringFromUnicode( buffer, 0, 512 );
					bufflen = (uint)buffer.Length;
					Win32API.RegQueryValueEx( key, "DriverDate", 0, out keytype, buffer, ref bufflen );
					driver.DriverDate = StringUtility.StringFromUnicode( buffer, 0, 512 );
					bufflen = (uint)buffer.Length;
					Win32API.RegQueryValueEx( key, "DriverVersion", 0, out keytype, buffer, ref bufflen );
					driver.DriverVersion = StringUtility.StringFromUnicode( buffer, 0, 512 );
					// Closes the driver key before leaving the loop, so the key is not left open.
					Win32API.RegCloseKey( key );
					break;
					}
				}
			}
		// Destroys the device list on both the normal end of the scan and the break paths. Only
		// the early return happens before the list exists.
		Win32API.SetupDiDestroyDeviceInfoList( h );
		return driver;
		}
		//--------------------------------------------------------------------------------
		//  Format RENTEVAN CAN  Request		
		protected static byte[] FormatRENTEVANRequest( MBEUSBRequestClass cl, MBEUSBRequestFunction fn, out uint nbytes, params object[] data)
		{
		// Builds a request block: byte 0 is the class, byte 1 the function, then each argument in
		// order. nbytes counts the bytes actually used. Example: SetupCANMessage with port 0,
		// message 3, id 0x12345678u, flags 0x01 and interval 100 gives 2+1+1+4+1+2 = 11 bytes: 00
		// 03 12 34 56 78 01 00 64 after the header.
		int pi;
		// The block is always 64 bytes whatever nbytes says. Unused bytes stay zero, and
		// WriteDataToBuffer writes its payload straight into this array after the header.
		byte[] block = new byte[64];
		block[0] = (byte)cl;
		block[1] = (byte)fn;
		nbytes = 2;
		// With params, a call with no extra arguments passes an empty array rather than null, so
		// both cases produce just the 2-byte header.
		if (data != null){
			int outbytes = 2;
			for (pi = 0; pi < data.Length; pi++){
				// A null argument is skipped and adds no bytes, so a null string or array simply
				// disappears from the request.
				if (data[pi] != null){
					// Types are matched exactly with GetType. An int literal such as 0 falls
					// through to the failure branch, which is why callers write (byte)0 and cast
					// enums to byte.
					if (data[pi].GetType() == typeof( byte )) {
						block[outbytes++] = (byte)data[pi];
						nbytes += 1;
						}
					else if (data[pi].GetType() == typeof( byte[] )) {
						byte[] bval = (byte[])data[pi];
						for (int index = 0; index < bval.Length; index++){
							// Array contents stop at the 64-byte limit. Any extra elements are
							// dropped without an error.
							if (outbytes >= block.Length)
								break;
							block[outbytes++] = bval[index];
							nbytes += 1;
							}
						}
					else if (data[pi].GetType() == typeof( ushort )) {
						ushort val = (ushort)data[pi];
						// A ushort is written big-endian: 0x1234 becomes 12 34.
						block[outbytes++] = (byte)((val >> 8) & 0xff);
						block[outbytes++] = (byte)(val & 0xff);
						nbytes += 2;
						}
					else if (data[pi].GetType() == typeof( ushort[] )) {
						ushort[] val = (ushort[])data[pi];
						// Each ushort element is written big-endian. The space check happens only
						// before each element is written.
						for (int index = 0; index < val.Length; index++){
							if (outbytes >= block.Length)
								break;
							block[outbytes++] = (byte)((val[index] >> 8) & 0xff);
							block[outbytes++] = (byte)(val[index] & 0xff);
							nbytes += 2;
							}
						}
					else if (data[pi].GetType() == typeof( uint )) {
						uint val = (uint)data[pi];
						// A uint is written big-endian as 4 bytes: 0x01020304 becomes 01 02 03 04.
						block[outbytes++] = (byte)((val >> 24) & 0xff);
						block[outbytes++] = (byte)((val >> 16) & 0xff);
						block[outbytes++] = (byte)((val >> 8) & 0xff);
						block[outbytes++] = (byte)(val & 0xff);
						nbytes += 4;
						}
					else if (data[pi].GetType() == typeof( string )) {
						string val = (string)data[pi];
						// Each character is truncated to its low 8 bits. Copying stops at the
						// first NUL character or at the block end, and no length byte is added;
						// callers that need one pass it as a separate byte argument.
						for (int index = 0; index < val.Length; index++){
							if (outbytes >= block.Length)
								break;
							if (val[index] == 0)
								break;
							block[outbytes++] = (byte)val[index];
						    nbytes += 1;
							}
						}
					else{
						// Any other argument type (int, enum, long and so on) gives nbytes 0 and a
						// null block instead of a partial request.
						nbytes = 0;
						return null;
						}
					}
				}
			}
		return block;
		}
		//--------------------------------------------------------------------------------
		//  RENTEVAN Transaction
		protected DeviceResult RENTEVANTransaction( byte[] outdata, uint noutbytes, out byte[] indata, uint ninexpected, out uint ninbytes )
		{			
			// The first overload allocates the response buffer itself and hands it back through
			// indata.
			ninbytes = 0;
			// Rounds up to whole 64-byte blocks with at least one spare block: 0 or 9 expected
			// gives 64 bytes, 64 expected gives 128, 255 gives 256.
			uint bufflen = 64 * ((ninexpected / 64) + 1);
			indata = new byte[ bufflen ];
			// A closed port returns NoPort before any I/O. indata is already allocated at this
			// point, so callers never receive a null buffer.
			if (!IsOpen)
				return DeviceResult.NoPort;      
			// Transport failure and an empty reply both map to NoResponse, and neither reaches the
			// status decoding below.
			if (!Transaction( outdata, noutbytes, indata, ninexpected, out ninbytes ))
				return DeviceResult.NoResponse;
			if (ninbytes == 0)
				return DeviceResult.NoResponse;
			// Byte 0 of the reply is the device status code, and payload starts at byte 1. This is
			// why every parser in the class reads from index 1.
			return DeviceResultFromUsbResult( (USBResponse)indata[ 0 ] );
			}
		//-------------------
		protected DeviceResult RENTEVANTransaction( byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes)
		{			
			// The second overload writes into a buffer the caller supplies, which must be large
			// enough for whatever Transaction writes. ReadNextDataChunk uses it to reuse one chunk
			// buffer.
			ninbytes = 0;
			if (!IsOpen)
				return DeviceResult.NoPort;  
			if (!Transaction( outdata, noutbytes, indata, ninexpected, out ninbytes ))
				return DeviceResult.NoResponse;
			if (ninbytes == 0)
				return DeviceResult.NoResponse;
			return DeviceResultFromUsbResult( (USBResponse)indata[ 0 ] );
			}
		//--------------------------------------------------------------------------------
		//  DeviceResult From USB Result
		public static DeviceResult DeviceResultFromUsbResult( USBResponse usbresult )
		{
		// Unlisted codes fall to Failed. Two codes map to NoSupport, three to ParametersInvalid,
		// and both NullData and NoResponse become NoDataPending.
		DeviceResult result;
		switch (usbresult){
			default:				result = DeviceResult.Failed;				break;
			case USBResponse.Success:					result = DeviceResult.Success;				break;
			case USBResponse.UnsupportedClass:					result = DeviceResult.NoSupport;				break;
			case USBResponse.UnsupportedFunction:					result = DeviceResult.NoSupport;				break;
			case USBResponse.ExpectedData:					result = DeviceResult.ParametersInvalid;				break;
			case USBResponse.UnexpectedData:					result = DeviceResult.ParametersInvalid;				break;
			case USBResponse.InvalidData:					result = DeviceResult.ParametersInvalid;				break;
			case USBResponse.NullData:					result = DeviceResult.NoDataPending;				break;
			case USBResponse.TimeOut:					result = DeviceResult.TimeOut;				break;
			case USBResponse.Busy:					result = DeviceResult.Busy;				break;
			case USBResponse.Locked:					result = DeviceResult.SecurityLocked;				break;
			case USBResponse.PINCoded:					result = DeviceResult.PINCoded;				break;
			case USBResponse.Overflow:					result = DeviceResult.Overflow;				break;
			case USBResponse.NoResponse:					result = DeviceResult.NoDataPending;				break;
			}
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Wait For Transfer Complete
		public virtual DeviceResult WaitForTransferComplete( bool iscode, int estimatedtime, uint maximumtime, out ushort bytesdone )
		{
		// Waits for a code download (iscode true) or data transfer to finish. It sleeps for the
		// estimate, polls the matching progress request while the device answers Busy, and finally
		// resets the buffer pointer to 0.
		bytesdone = 0;
		DeviceResult result;
		USBCANResult canresult = USBCANResult.UnknownError;
		// estimatedtime must be zero or positive: Thread.Sleep treats -1 as an infinite wait and
		// throws for other negative values.
		Thread.Sleep( estimatedtime );
		DateTime timestart = DateTime.Now;
		// Polls every 30 ms. maximumtime is counted from the end of the initial sleep, so the
		// total wait is about estimatedtime plus maximumtime.
		do{
			if (!iscode)
				result = GetDataTransferProgress( out canresult, out bytesdone );
			else
				result = GetCodeDownloadProgress( out canresult, out bytesdone );
			// A request that succeeded but carries a CAN error returns that error translated at
			// once. This path skips the buffer-pointer reset.
			if ((result == DeviceResult.Success) && (canresult != USBCANResult.Success))
				return getinterfaceerrorfrommbecanpacketerror( canresult );
			// Any result other than Busy ends polling. If the time runs out while the device is
			// still Busy, Busy is returned.
			if (result != DeviceResult.Busy)
				break;
			Thread.Sleep( 30 );
			}while ((DateTime.Now - timestart).TotalMilliseconds < maximumtime);
		//--------------------------
		//	Reset buffer pointer
		timestart = DateTime.Now;
		// Resends the reset without any delay for up to 1 s while the device is Busy. The reset's
		// own result is discarded; the polling result is what gets returned.
		do{
			if (SetBufferPointer( 0 ) != DeviceResult.Busy)
				break;
			}while ((DateTime.Now - timestart).TotalMilliseconds < 1000);
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Interface Error From CAN Packet Error
		protected DeviceResult getinterfaceerrorfrommbecanpacketerror( USBCANResult code )
		{
		// Both missing write packets and write timeouts become Secondary. Missing read packets and
		// invalid packet types become InvalidResponse. Unlisted codes, including UnknownError,
		// become Failed.
		switch (code){
			case USBCANResult.Success:					return DeviceResult.Success;
			case USBCANResult.LastWriteMissingPackets:					return DeviceResult.Secondary;
			case USBCANResult.LastWriteTimedOut:					return DeviceResult.Secondary;
			case USBCANResult.LastReadMissingPackets:					return DeviceResult.InvalidResponse;
			case USBCANResult.InvalidPacketType:					return DeviceResult.InvalidResponse;
			case USBCANResult.LastReadTimedOut:					return DeviceResult.TimeOut;
			case USBCANResult.InvalidHighLevel:					return DeviceResult.Tertiary;
			case USBCANResult.BusBusy:					return DeviceResult.PortBusy;
			default:				return DeviceResult.Failed;
			}
		}
		//--------------------------------------------------------------------------------
		//  Get Identifier		
		public DeviceResult GetIdentifier( out string id )
		{
		// Reads the identifier string. On success it also stores it in Identifier and logs it.
		id = null;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// A header-only request: 2 bytes, class and function, with no arguments.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        // Interlock is held only around the exchange, so two threads cannot interleave a request
        // with someone else's response. It is released before parsing because the reply sits in a
        // local buffer.
        Interlock.WaitOne();
		// Asks for 9 payload bytes after the status byte.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 9, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Takes reply bytes 1 to 9 one character each, control or zero bytes included. A
			// successful id is therefore always 9 characters long.
			id = "";
			for (int index = 1; index < 10; index++)
				id += (char)inblock[ index ];
			Identifier = id;
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "Id = {0}", id ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Serial Number
		public DeviceResult GetSerialNumber( out string serialn )
		{
		// Eight raw reply bytes, from index 1 to 8, are copied out and given to
		// translateserialnumber to produce the text form.
		byte[] temp = new byte[ 8 ];
		serialn = null;
		logstartmethod();
		byte[] inblock;
		byte index;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 8, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			for (index = 0; index < 8; index++)
				temp[ index ] = inblock[ 1 + index ];
			translateserialnumber( temp, out serialn );
			// Stores the serial number on the object; failure leaves the previous value in place.
			SerialNumber = serialn;
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "Serial# = {0}", serialn ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Report Device Type
		public DeviceResult GetDeviceType( out DeviceFunction devtype )
		{
		devtype = DeviceFunction.None;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the ExtendedDeviceDescription class with the function code named GetIdentifier. The
		// single reply byte is cast directly to DeviceFunction.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.ExtendedDeviceDescription, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			devtype = (DeviceFunction)inblock[ 1 ];
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "Type = {0}", devtype.ToString() ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Boot Block Identifier		
		public DeviceResult GetBootBlockIdentifier( out string id )
		{
		id = null;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 8, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			id = "";
			// Keeps only bytes of 32 or more, so the boot id can be anywhere from 0 to 8
			// characters long.
			for (int index = 1; index < 9; index++)
				if (inblock[ index ] >= 32)
					id += (char)inblock[ index ];
			BootBlockIdentifier = id;
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "Boot id = {0}", id ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Bill of Materials Number		
		public DeviceResult GetBillOfMaterialsNumber( out string bom )
		{
		bom = null;
		logstartmethod();		
		byte[] inblock;
		byte index;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetBillOfMaterialsNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 8, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Unlike the boot id, all 8 bytes are kept, control characters included. The result is
			// not stored on the object.
			StringBuilder buffer = new StringBuilder();
			for (index = 0; index < 8; index++)
				buffer.Append( (char)inblock[ 1 + index ] );
			bom = buffer.ToString();
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "BOM# = {0}", bom ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Code CRC 32		
		public DeviceResult GetCodeCRC32( out uint crc )
		{
		// Only reply bytes 1 to 4 are used, although 8 are requested.
		crc = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetCodeCRC32, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 8, out inbytes );
		Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Builds the value from bytes 2, 1, 4, 3 in that order. Reply 11 22 33 44 gives
			// 0x22114433: each 16-bit half is stored low byte first, with the high half first.
			crc = inblock[ 2 ];
			crc = (crc << 8) | inblock[ 1 ];
			crc = (crc << 8) | inblock[ 4 ];
			crc = (crc << 8) | inblock[ 3 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Data CRC 32		
		public DeviceResult GetDataCRC32( out uint crc )
		{
		crc = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetDataCRC32, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 8, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Same byte order as GetCodeCRC32: reply 11 22 33 44 gives 0x22114433.
			crc = inblock[ 2 ];
			crc = (crc << 8) | inblock[ 1 ];
			crc = (crc << 8) | inblock[ 4 ];
			crc = (crc << 8) | inblock[ 3 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Supported Classes		
		public DeviceResult GetSupportedClasses( out ulong cls0to63, out ulong cls64to127, out ulong cls128to191, out ulong cls192to255 )
		{
		// All four masks start at zero, so a failed request reports no supported classes.
		cls0to63 = 0;
		cls64to127 = 0;
		cls128to191 = 0;
		cls192to255 = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetSupportedClasses, out outbytes );
        Interlock.WaitOne();
		// 32 reply bytes, one bit per request class for classes 0 to 255.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 32, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			cls0to63 = 0;
			// Reply byte 1 becomes the most significant byte of cls0to63, and each byte is also
			// copied to SupportedClasses at the same index. Reply bytes 1E 00 00 00 00 00 00 00
			// give 0x1E00000000000000.
			for (int index = 0; index < 8; index++){
				// SupportedClasses keeps these bytes for AssignUSBDeviceFunction and
				// HasHighSpeedTransferSupport, so this method must succeed before either gives a
				// meaningful answer.
				SupportedClasses[ index ] = inblock[ 1 + index ];
				cls0to63 = cls0to63 << 8;
				cls0to63 += (ulong)inblock[ 1 + index ];
				}
			cls64to127 = 0;
			for (int index = 8; index < 16; index++){
				SupportedClasses[ index ] = inblock[ 1 + index ];
				cls64to127 = cls64to127 << 8;
				cls64to127 += (ulong)inblock[ 1 + index ];
				}
			cls128to191 = 0;
			for (int index = 16; index < 24; index++){
				SupportedClasses[ index ] = inblock[ 1 + index ];
				cls128to191 = cls128to191 << 8;
				cls128to191 += (ulong)inblock[ 1 + index ];
				}
			cls192to255 = 0;
			for (int index = 24; index < 32; index++){
				SupportedClasses[ index ] = inblock[ 1 + index ];
				cls192to255 = cls192to255 << 8;
				cls192to255 += (ulong)inblock[ 1 + index ];
				}
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Supported Functions For Class		
		public DeviceResult GetSupportedFunctions( MBEUSBRequestClass cls, out ulong fun0to63, out ulong fun64to127, out ulong fun128to191, out ulong fun192to255 )
		{
		fun0to63 = 0;
		fun64to127 = 0;
		fun128to191 = 0;
		fun192to255 = 0;
		logstartmethod( cls );
		byte[] inblock;
		uint inbytes, outbytes;
		// The class to query goes as a single byte after the header. The reply is packed like
		// GetSupportedClasses but is not stored.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicDeviceDescription, MBEUSBRequestFunction.GetSupportedFunctions, out outbytes, (byte)cls );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 32, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			fun0to63 = 0;
			for (int index = 0; index < 8; index++){
				fun0to63 = fun0to63 << 8;
				fun0to63 += (ulong)inblock[ 1 + index ];
				}
			fun64to127 = 0;
			for (int index = 8; index < 16; index++){
				fun64to127 = fun64to127 << 8;
				fun64to127 += (ulong)inblock[ 1 + index ];
				}
			fun128to191 = 0;
			for (int index = 16; index < 24; index++){
				fun128to191 = fun128to191 << 8;
				fun128to191 += (ulong)inblock[ 1 + index ];
				}
			fun192to255 = 0;
			for (int index = 24; index < 32; index++){
				fun192to255 = fun192to255 << 8;
				fun192to255 += (ulong)inblock[ 1 + index ];
				}
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Set Serial Number		
		public DeviceResult SetSerialNumber( uint serialnum )
		{
		uint inbytes, outbytes;
		byte[] inblock;
		// Reverses the byte order: 0x12345678 becomes 0x78563412. Because the formatter then
		// writes it big-endian, the wire carries 78 56 34 12, the original value least significant
		// byte first.
		uint temp = (serialnum & 0xff);
		temp = temp << 8;
		temp |= (serialnum >> 8) & 0xff;
		temp = temp << 8;
		temp |= (serialnum >> 16) & 0xff;
		temp = temp << 8;
		temp |= (serialnum >> 24) & 0xff;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.ExtendedDeviceDescription, MBEUSBRequestFunction.SetSerialNumber, out outbytes, temp );
        Interlock.WaitOne();
        DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Set Bill of Materials Number		
		public DeviceResult SetBillOfMaterialsNumber( string bom )
		{
		uint inbytes, outbytes;
		byte[] inblock;
		// The string is sent as raw characters with no length byte. Up to 62 fit after the header,
		// and a NUL character ends it early.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.ExtendedDeviceDescription, MBEUSBRequestFunction.SetBillOfMaterialsNumber, out outbytes, bom );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Number of Ports available		
		public DeviceResult GetNumberofCANPorts( out byte nports )
		{
		nports = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the BasicCAN class with the function code named GetIdentifier; the single reply
		// byte is the port count.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			nports = inblock[ 1 ];
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "# of ports = {0}", nports ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Stop CAN		
		public DeviceResult StopCAN( byte port )
		{
		logstartmethod( port );
		byte[] inblock;
		uint inbytes, outbytes;
		// Only the port number follows the header, and no payload is expected back.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.StopCAN, out outbytes, port );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start CAN		
		public DeviceResult StartCAN( byte port )
		{
		logstartmethod( port );
		byte[] inblock;
		uint inbytes, outbytes;
		// Same request shape as StopCAN, with the StartCAN function code.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.StartCAN, out outbytes, port );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Set CAN Baud		
		public DeviceResult SetCANBaud( byte port, CANBaudRate baud )
		{
		logstartmethod( port, baud );
		byte[] inblock;
		uint inbytes, outbytes;
		// The baud rate is sent as its enum value cast to one byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.SetCANBaudRate, out outbytes, port, (byte)baud );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Clear All CAN Messages		
		public DeviceResult ClearAllCANMessages( byte port )
		{
		logstartmethod( port );
		byte[] inblock;
		uint inbytes, outbytes;
		// Only the port number is sent; the request clears every message on that port.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.ClearAllCANMessages, out outbytes, port );
        Interlock.WaitOne(); 
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Setup CAN Message		
		public DeviceResult SetupCANMessage( byte port, byte messagenum, uint messageid, CANMessageType flags, ushort transmitinterval )
		{
		logstartmethod( port, messagenum, messageid, flags, transmitinterval );
		byte[] inblock;
		uint inbytes, outbytes;
		// Layout after the header: port, message number, 4-byte id big-endian, flags byte, 2-byte
		// interval big-endian, for 11 bytes in total.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.SetCANMessage, out outbytes, port, messagenum, messageid, (byte)flags, transmitinterval );
        Interlock.WaitOne();
        DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Clear CAN Message		
		public DeviceResult ClearCANMessage( byte port, byte message )
		{
		logstartmethod( port, message );
		byte[] inblock;
		uint inbytes, outbytes;
		// Port and message number are sent as two single bytes.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.ClearCANMessage, out outbytes, port, message );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Activate CAN Message		
		public DeviceResult ActivateCANMessage( byte port, byte message )
		{
		logstartmethod( port, message );
		byte[] inblock;
		uint inbytes, outbytes;
		// Same two-byte argument layout as ClearCANMessage.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.ActivateCANMessage, out outbytes, port, message );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Transmit CAN Message		
		public DeviceResult TransmitCANMessage( byte port, byte message, byte[] data )
		{
		// Requires at least 8 data bytes. The whole array is appended, so an array longer than 8
		// sends more bytes, up to the 64-byte block limit.
		if (data == null)
			return DeviceResult.ParametersInvalid;
		if (data.Length < 8)
			return DeviceResult.ParametersInvalid;
		logstartmethod( port, message, data );
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.TransmitCANMessage, out outbytes, port, message, data );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Recieve CAN Message		
		public DeviceResult RecieveCANMessage( byte port, byte message, byte[] data )
		{
		if (data == null)
			return DeviceResult.ParametersInvalid;
		if (data.Length < 8)
			return DeviceResult.ParametersInvalid;
		// The data array is not logged here; it is only the destination for the received bytes.
		logstartmethod( port, message );
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BasicCAN, MBEUSBRequestFunction.RecieveCANMessage, out outbytes, port, message );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 9, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Copies reply bytes 2 to 9 into data[0..7]; reply byte 1 is not used. A failed
			// request leaves data unchanged.
			for (int index = 0; index < 8; index++)
				data[ index ] = inblock[ index + 2 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Buffer Size		
		public DeviceResult GetBufferSize( out ushort size )
		{
		size = 0;
		// Cleared first so that a failed request leaves LastBufferSize at 0, not at a stale size.
		LastBufferSize = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Big-endian: reply bytes 01 00 give 256.
			size = (ushort)((inblock[ 1 ] << 8) + inblock[ 2 ]);
			LastBufferSize = size; 
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Set Buffer Pointer		
		public DeviceResult SetBufferPointer( ushort pointer )
		{
		logstartmethod( pointer );
		byte[] inblock;
		uint inbytes, outbytes;
		// The pointer goes as a big-endian ushort, so 0x0100 is sent as 01 00.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.SetBufferPointer, out outbytes, pointer );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Buffer Pointer		
		public DeviceResult GetBufferPointer( out ushort pointer )
		{
		pointer = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the BufferAccessAndControl class with the function code named GetSerialNumber, and
		// reads back a big-endian ushort.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success)
			pointer = (ushort)((inblock[ 1 ] << 8) + inblock[ 2 ]);
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read Data From Buffer		
		public DeviceResult ReadDataFromBuffer( byte bytestoread, out byte bytesread, byte[] data, uint offset )
		{
		bytesread = 0;
		// Zero-length reads and null buffers are rejected before any I/O.
		if ((bytestoread == 0) || (data == null))
			return DeviceResult.ParametersInvalid;
		if (data.Length < bytestoread)
			return DeviceResult.ParametersInvalid;
		logstartmethod( bytestoread );
		byte[] inblock;
		byte index;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.ReadDataFromBuffer, out outbytes, bytestoread );
        Interlock.WaitOne();
		// Expects a count byte plus up to bytestoread data bytes.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, (uint)(bytestoread + 1), out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// The device's own count in reply byte 1 decides how much is copied, starting at
			// data[offset]. The caller must make sure offset plus that count fits in data.
			bytesread = inblock[ 1 ];
			for (index = 0; index < bytesread; index++)
				data[ index + offset ] = inblock[ 2 + index ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Write Data To Buffer		
		public DeviceResult WriteDataToBuffer( byte bytestowrite, out byte byteswritten, byte[] data, uint offset )
		{
		byteswritten = 0;
		// The limit of 61 is the 64-byte block minus the 2-byte header and the 1-byte count.
		if ((bytestowrite == 0) || (data == null) || (bytestowrite > 61))
			return DeviceResult.ParametersInvalid;
		if (data.Length < bytestowrite)
			return DeviceResult.ParametersInvalid;
		logstartmethod( bytestowrite );
		byte[] inblock;
		uint inbytes, outbytes;
		byte index;
		// The formatter writes the header and count (3 bytes). The payload is then copied straight
		// into the block at index 3, and outbytes grows to match: writing 61 bytes sends a full
		// 64-byte block.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.WriteDataToBuffer, out outbytes, bytestowrite );
		for (index = 0; index < bytestowrite; index++)
			outblock[ 3 + index ] = data[ offset + index ];
		outbytes += bytestowrite;
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Reply byte 1 is how many bytes the device accepted, which may be fewer than
			// requested.
			byteswritten = inblock[ 1 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Report Number of Unread Bytes in Circular Buffer		
		public DeviceResult GetUnreadCircularBufferCount( out ushort unreadbytes )
		{
		unreadbytes = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the function code named GetBillOfMaterialsNumber in the buffer class; the reply is
		// a big-endian count.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.GetBillOfMaterialsNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			unreadbytes = (ushort)((inblock[ 1 ] << 8) + inblock[ 2 ]);
			}
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read Data From Cirular Buffer		
		public virtual DeviceResult ReadDataFromCircularBuffer( out byte[] data )
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.GetCodeCRC32, out outbytes );
        Interlock.WaitOne();
		// Asks for up to 255 bytes, so the response buffer is 256 bytes.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 255, out inbytes );
        Interlock.ReleaseMutex();
		// data is built from the byte count, whatever the status. The status byte is dropped: 20
		// bytes received gives 19 data bytes, 1 byte gives an empty array, and 0 gives null.
		data = null;
		if (inbytes > 0){
			data = new byte[ inbytes - 1 ];
			for (uint index = 0; index < (inbytes - 1); index++)
				data[ index ] = inblock[ index + 1 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read A Segment Capture
		public virtual DeviceResult ReadSegmentCapture( out byte[] data, double timeouttotalsec, double timeoutnoreadms, int interreadtimems )
		{
		// Replaces the static statistics object that every USBDevice shares, so a capture on one
		// device overwrites another device's figures.
		SegmentReadStatistics = new SegmentReadStats();
		// Collects up to 64 KiB. The loop ends when the buffer is full, when the total timeout
		// passes, or when no data has arrived for timeoutnoreadms.
		int maxdatabytes = (64 * 1024);
		data = new byte[ maxdatabytes ];
		int bytestogo = maxdatabytes;

		DateTime timestart = DateTime.Now, timeoflastread = DateTime.Now;
		TimeSpan totaltimeout = TimeSpan.FromSeconds( timeouttotalsec );
		int bytesreadto = 0;
		TimeSpan totaltime;
		DeviceResult result = DeviceResult.NoResponse;
		Stopwatch timebwreads = new Stopwatch();
		Stopwatch timebwdata = new Stopwatch();
		Stopwatch delaytimer = new Stopwatch();
		do{
			//-------------------------------
			int maxbytestoread = bytestogo;
			//-------------------------------
			if (maxbytestoread > 256)
				maxbytestoread = 256;
			//---------------------------
			//	Deal with elapsed time between reads - can be halted in middle
			if (timebwreads.IsRunning){
				// Measures the gap between consecutive read attempts, including any inter-read
				// delay. It is not running on the first pass, so N attempts produce N-1 samples.
				timebwreads.Stop();
				TimeSpan elapsedread = timebwreads.Elapsed;
				double elapsedreadms = elapsedread.TotalMilliseconds;
				SegmentReadStatistics.AverageTimeBetweenReads += elapsedreadms;
				SegmentReadStatistics.MinTimeBetweenReads = Math.Min( elapsedreadms, SegmentReadStatistics.MinTimeBetweenReads );
				SegmentReadStatistics.MaxTimeBetweenReads = Math.Max( elapsedreadms, SegmentReadStatistics.MaxTimeBetweenReads );
				timebwreads.Reset();
				timebwreads.Start();
				}
			//--------------------------------
			//	Attempt read
			byte[] inblock;
			// Each attempt goes through the virtual ReadDataFromCircularBuffer, so subclasses can
			// change how a chunk is fetched.
			result = ReadDataFromCircularBuffer( out inblock );
			SegmentReadStatistics.NumberReadAttempts++;
			timebwreads.Start();
			//---------------------------------
			int inbytes = 0;
			if (inblock != null)
				inbytes = inblock.Length;
			// A non-empty chunk updates the data counters and restarts the idle window used by the
			// no-data timeout.
			if (inbytes > 0){
				SegmentReadStatistics.NumberReadsWithData++;
				timeoflastread = DateTime.Now;
				//--------
				SegmentReadStatistics.MinDataRead = Math.Min( SegmentReadStatistics.MinDataRead, inbytes );
				SegmentReadStatistics.MaxDataRead = Math.Max( SegmentReadStatistics.MaxDataRead, inbytes );
				//--------
				if (timebwdata.IsRunning){
					timebwdata.Stop();
					TimeSpan elapseddata = timebwdata.Elapsed;
					double elapseddatams = elapseddata.TotalMilliseconds;
					SegmentReadStatistics.AverageTimeBetweenData += elapseddatams;
					SegmentReadStatistics.MinTimeBetweenData = Math.Min( elapseddatams, SegmentReadStatistics.MinTimeBetweenData );
					SegmentReadStatistics.MaxTimeBetweenData = Math.Max( elapseddatams, SegmentReadStatistics.MaxTimeBetweenData );
					}
				//--------
				if ((bytesreadto + inbytes) > data.Length)
					inbytes = (data.Length - bytesreadto);
				Array.Copy( inblock, 0, data, bytesreadto, inbytes );
				bytestogo -= inbytes;
				bytesreadto += inbytes;
				timebwdata.Reset();
				timebwdata.Start();
				//--------
			}else{
				SegmentReadStatistics.NumberEmptyReads++;
				// Idle time is measured from the last data, or from the start if nothing has
				// arrived. It is checked only after an empty read.
				TimeSpan noinitandidle = DateTime.Now - timeoflastread;
				//--------------------
				//	Did we timeout because we haven't seen any data
				if (noinitandidle.TotalMilliseconds >= timeoutnoreadms)
					break;
				}
			// totaltime is updated every pass and is what the loop condition tests against
			// totaltimeout.
			totaltime = DateTime.Now - timestart;
			//-------------------
			if (interreadtimems > 0){
				delaytimer.Start();
				do{}while (delaytimer.ElapsedMilliseconds < interreadtimems);
				delaytimer.Stop();
				delaytimer.Reset();
				}
			}while ((totaltime.TotalMilliseconds <= totaltimeout.TotalMilliseconds) && (bytestogo > 0));
		//--------------------------
		//	Adjust memory block size
		if (bytesreadto < maxdatabytes)
			Array.Resize<byte>( ref data, bytesreadto );		
		//------------------------
		//	Reinterpreter return value
		if (bytesreadto < maxdatabytes){
			// The device status of the last read is replaced: 0 bytes gives NoResponse, a partial
			// buffer gives ShortResponse, and exactly 65536 bytes gives Success.
			if (bytesreadto == 0)
				result = DeviceResult.NoResponse;
			else
				result = DeviceResult.ShortResponse;
			}else
			result = DeviceResult.Success;
		//--------------------------
		//	Clear Buffer
		ClearCircularBuffer();
		// The total includes the ClearCircularBuffer request sent just before this line; the
		// circular buffer is cleared on every exit from the loop.
		SegmentReadStatistics.TotalProcedureTime = (int)(DateTime.Now - timestart).TotalMilliseconds;
		//-------------------------
		//	Normalise time averages
		if (SegmentReadStatistics.NumberReadAttempts > 0){
			// Both sums are divided by the number of attempts, not the number of samples. Four
			// attempts 10 ms apart sum 30 ms over three gaps and report 7.5 ms.
			SegmentReadStatistics.AverageTimeBetweenReads /= SegmentReadStatistics.NumberReadAttempts;
			SegmentReadStatistics.AverageTimeBetweenData /= SegmentReadStatistics.NumberReadAttempts;
			}
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Clear Cirular Buffer		
		public DeviceResult ClearCircularBuffer()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the buffer class with the function code named GetDataCRC32; no payload is expected
		// back.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.GetDataCRC32, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Read Buffer Pointer		
		public DeviceResult GetReadBufferPointer( out ushort pointer )
		{
		pointer = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the buffer class with the function code named TransmitCANMessage, and reads a
		// big-endian ushort.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.BufferAccessAndControl, MBEUSBRequestFunction.TransmitCANMessage, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
		Interlock.ReleaseMutex();
		if (result == DeviceResult.Success)
			pointer = (ushort)((inblock[ 1 ] << 8) + inblock[ 2 ]);
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Single Frame Transaction		
		public DeviceResult StartSingleFrameTransaction( byte txport, byte txmsg, byte rxport, byte rxmsg, byte nbytestowrite, byte writegaptime, byte nbytestoread, ushort readtimeout, byte[] data )
		{
		if ((nbytestowrite == 0) || (data == null))
			return DeviceResult.ParametersInvalid;
		if (data.Length < nbytestowrite)
			return DeviceResult.ParametersInvalid;
		logstartmethod( txport, txmsg, rxport, rxmsg, nbytestowrite, writegaptime, nbytestoread, readtimeout );
		byte[] inblock;
		uint inbytes, outbytes;
		// Argument order on the wire: txport, txmsg, count, gap, rxport, rxmsg, read count, 2-byte
		// timeout, then the whole data array. That is 11 bytes before the data, so at most 53 data
		// bytes fit. The full array is sent, not just nbytestowrite bytes.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANSingleFrameTransactions, MBEUSBRequestFunction.StartSingleFrameTransaction, out outbytes, txport, txmsg, nbytestowrite, writegaptime, rxport, rxmsg, nbytestoread, readtimeout, data );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read Single Frame Transaction Response		
		public DeviceResult ReadSingleFrameTransaction( byte nbytestoread, out USBCANResult canresult, out byte bytesread, byte[] data )
		{
		bytesread = 0;
		canresult = USBCANResult.UnknownError;
		if ((nbytestoread == 0) || (data == null))
			return DeviceResult.ParametersInvalid;
		if (data.Length < nbytestoread)
			return DeviceResult.ParametersInvalid;
		logstartmethod( nbytestoread );
		byte[] inblock;
		uint inbytes, outbytes;
		byte index;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANSingleFrameTransactions, MBEUSBRequestFunction.ReadSingleFrameTransaction, out outbytes, nbytestoread );
        Interlock.WaitOne();
		// Expects a CAN result byte and a count byte ahead of the data.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, (uint)(nbytestoread + 2), out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Reply byte 1 is the CAN-level result, which is also kept in LastUSBCANResult. Byte 2
			// is the count, and data starts at byte 3; the copy is bounded by both the count and
			// data.Length.
			canresult = (USBCANResult)inblock[ 1 ];
			LastUSBCANResult = canresult;
			bytesread = inblock[ 2 ];
			for (index = 0; (index < bytesread) && (index < data.Length); index++)
				data[ index ] = inblock[ 3 + index ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Last High Level Error Code		
		public DeviceResult GetLastHighLevelErrorCode( out byte lasterror )
		{
		lasterror = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Uses the single-frame class with the function code named GetSerialNumber; the single
		// reply byte is the last error code.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANSingleFrameTransactions, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			lasterror = inblock[ 1 ];
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "last CAN error = {0}", lasterror ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Buffered Code Download		
		public DeviceResult StartBufferedCodeDownload( byte txport, byte txmsg, byte rxport, byte rxmsg, byte writegaptime, ushort readtimeout, ushort nbytestosend, ushort address, byte segment, byte cpumask )
		{
		if (nbytestosend == 0)
			return DeviceResult.ParametersInvalid;
		logstartmethod( txport, txmsg, rxport, rxmsg, readtimeout, nbytestosend, address, segment, cpumask );
		byte[] inblock;
		uint inbytes, outbytes;
		// Layout after the header: the four port and message bytes, gap, timeout (2 bytes), byte
		// count (2), address (2), segment and CPU mask, for 15 bytes in total. Progress is then
		// polled with GetCodeDownloadProgress, for example through WaitForTransferComplete with
		// iscode set to true.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANProtocolBufferedCodeDownload, MBEUSBRequestFunction.StartBufferedCodeDownload, out outbytes, txport, txmsg, rxport, rxmsg, writegaptime, readtimeout, nbytestosend, address, segment, cpumask );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Code Download Process Status		
		public DeviceResult GetCodeDownloadProgress( out USBCANResult canresult, out ushort bytessent )
		{
		canresult = USBCANResult.UnknownError;
		bytessent = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANProtocolBufferedCodeDownload, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		// Three reply bytes: the CAN result, then a big-endian count of bytes sent.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 3, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			canresult = (USBCANResult)inblock[ 1 ];
			LastUSBCANResult = canresult;
			bytessent = (ushort)((inblock[ 2 ] << 8) + inblock[ 3 ]);
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "CAN result = {0}  bytes send = {1}", canresult, bytessent.ToString() ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Buffered Data Upload		
		public DeviceResult StartBufferedDataUpload( byte txport, byte txmsg, byte rxport, byte rxmsg, byte sector, ushort readtimeout, ushort nbytestoread, ushort address, byte segment, DataClass dataclass, byte writegaptime )
		{
		if (nbytestoread == 0)
			return DeviceResult.ParametersInvalid;
		logstartmethod( txport, txmsg, rxport, rxmsg, readtimeout, nbytestoread, address, segment, dataclass, writegaptime );
		byte[] inblock;
		uint inbytes, outbytes;
		// Unlike the code download, sector comes before the timeout and the write gap comes last.
		// The data class is cast to one byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANProtocolBufferedDataTransfer, MBEUSBRequestFunction.StartBufferedDataUpload, out outbytes, txport, txmsg, rxport, rxmsg, sector, readtimeout, nbytestoread, address, segment, (byte)dataclass, writegaptime );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Buffered Data Download		
		public DeviceResult StartBufferedDataDownload( byte txport, byte txmsg, byte rxport, byte rxmsg, byte sector, ushort readtimeout, ushort nbytestowrite, ushort address, byte segment, DataClass dataclass, byte writegaptime )
		{
		if (nbytestowrite == 0)
			return DeviceResult.ParametersInvalid;
		logstartmethod( txport, txmsg, rxport, rxmsg, readtimeout, nbytestowrite, address, segment, dataclass, writegaptime );
		byte[] inblock;
		uint inbytes, outbytes;
		// Same layout as StartBufferedDataUpload; only the function code differs.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANProtocolBufferedDataTransfer, MBEUSBRequestFunction.StartBufferedDataDownload, out outbytes, txport, txmsg, rxport, rxmsg, sector, readtimeout, nbytestowrite, address, segment, (byte)dataclass, writegaptime );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}		
		//--------------------------------------------------------------------------------
		//  Get Data Upload/Download Process Status		
		public DeviceResult GetDataTransferProgress( out USBCANResult canresult, out ushort bytesdone )
		{
		canresult = USBCANResult.UnknownError;
		bytesdone = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.MBECANProtocolBufferedDataTransfer, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		// This is what WaitForTransferComplete polls when iscode is false. The reply holds the CAN
		// result and a big-endian count of bytes done.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 3, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			canresult = (USBCANResult)inblock[ 1 ];
			LastUSBCANResult = canresult;
			bytesdone = (ushort)((inblock[ 2 ] << 8) + inblock[ 3 ]);
			CoreEvents.Log.Add( CoreEvents.CommonEventType.DeviceCommsNote, String.Format( "CAN result = {0} bytes done = {1}", canresult, bytesdone.ToString() ) );
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Data Logger Properties		
		public DeviceResult GetDataLoggerProperties( out byte type, out uint capacity, out byte channels, out byte conditions, out byte parameter1, out byte parameter2, out ushort headersize )
		{
		type = 0;
		capacity = 0;
		channels = conditions = parameter1 = parameter2 = 0;
		headersize = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.DataLoggerControl, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        Interlock.WaitOne();
		// The 11 reply bytes are: type (1), capacity as a big-endian uint (2 to 5), channels (6),
		// conditions (7), two parameter bytes (8 and 9) and a big-endian header size (10 and 11).
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 11, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			type = inblock[ 1 ];
			capacity = ((uint)inblock[ 2 ] << 24) + ((uint)inblock[ 3 ] << 16) + ((uint)inblock[ 4 ] << 8) + inblock[ 5 ];
			channels = inblock[ 6 ];
			conditions = inblock[ 7 ];
			parameter1 = inblock[ 8 ];
			parameter2 = inblock[ 9 ];
			headersize = (ushort)((inblock[ 10 ] << 8) + inblock[ 11 ]);
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Logging System Status		
		public DeviceResult GetLoggingSystemStatus( out byte status, out uint bytesused )
		{
		status = 0;
		bytesused = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.DataLoggerControl, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		// The reply is a status byte followed by a big-endian 32-bit count of bytes used.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 5, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			status = inblock[ 1 ];
			bytesused = ((uint)inblock[ 2 ] << 24) + ((uint)inblock[ 3 ] << 16) + ((uint)inblock[ 4 ] << 8) + inblock[ 5 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Logging	
		public DeviceResult StartLogging()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Logger control with the function code named GetSerialNumber starts logging; no payload
		// comes back.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.DataLoggerControl, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Stop Logging	
		public DeviceResult StopLogging()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Logger control with the function code named GetSupportedClasses stops logging.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.DataLoggerControl, MBEUSBRequestFunction.GetSupportedClasses, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Write Data	
		public DeviceResult WriteData( DataClass dataclass, byte segment, ushort address, byte nbytes, byte[] data )
		{
		if ((nbytes == 0) || (data == null))
			return DeviceResult.ParametersInvalid;
		// The limit of 56 is the 64-byte block minus the header and the 6 fixed argument bytes.
		if ((data.Length < nbytes) || (nbytes > 56))
			return DeviceResult.ParametersInvalid;
		logstartmethod( dataclass, segment, address, nbytes );
		byte[] inblock;
		uint inbytes, outbytes;
		// Layout: a zero byte, data class, segment, big-endian address, count, then the whole data
		// array, truncated at the block end.
		byte[] outblock= FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetIdentifier, out outbytes, (byte)0, (byte)dataclass, segment, address, nbytes, data );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read Data	
		public DeviceResult ReadData( DataClass dataclass, byte segment, ushort address, byte nbytes, byte[] data )
		{
		if ((nbytes == 0) || (data == null))
			return DeviceResult.ParametersInvalid;
		if ((data.Length < nbytes) || (nbytes > 56))
			return DeviceResult.ParametersInvalid;
		logstartmethod( dataclass, segment, address, nbytes );
		byte[] inblock;
		byte index;
		uint inbytes, outbytes;
		// Same 6-byte argument prefix as WriteData, without the data.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes, (byte)0, (byte)dataclass, segment, address, nbytes );
        Interlock.WaitOne();
		// Expects exactly nbytes of payload, which are copied from reply byte 1.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, nbytes, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			for (index = 0; index < nbytes; index++)
				data[ index ] = inblock[ 1 + index ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Terminate Data Write	
		public DeviceResult TerminateDataWrite()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Data-transfer class with the function code named GetSerialNumber ends a write sequence.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Memory Status	
		public DeviceResult GetMemoryStatus( out byte status )
		{
		status = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Data-transfer class with the function code named GetSupportedClasses returns one status
		// byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetSupportedClasses, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success)
			status = inblock[ 1 ];
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read 16 Bit Realtime		
		public DeviceResult Read16bitRealtime( byte nvariables, ushort[] addresses, ushort[] data )
		{
		if (nvariables == 0)
			return DeviceResult.ParametersInvalid;
		if ((addresses == null) || (data == null))
			return DeviceResult.ParametersInvalid;
		if ((addresses.Length < nvariables) || (data.Length < nvariables))
			return DeviceResult.ParametersInvalid;
		logstartmethod();
		byte[] inblock; 
		byte index;
		byte outindex;
		uint inbytes, outbytes;
		// Sends the count and then every element of addresses big-endian, not only the first
		// nvariables, until the block is full.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetSupportedFunctions, out outbytes, nvariables, addresses );
        Interlock.WaitOne();
		// Two reply bytes per variable.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, (uint)(nvariables * 2), out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			outindex = 1;
			for (index = 0; index < nvariables; index++){
				// Replies come back low byte first, unlike the big-endian addresses sent: reply
				// bytes 34 12 give 0x1234.
				data[ index ] = inblock[ outindex++ ];
				data[ index ] |= (ushort)(inblock[ outindex++ ] << 8);
				}
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Erase Data		
		public DeviceResult EraseData( DataClass cls )
		{
		logstartmethod( cls );
		byte[] inblock;
		uint inbytes, outbytes;
		// The data class to erase is sent as one byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.USBEraseData, out outbytes, (byte)cls );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Data Chunk Size
		public DeviceResult GetDataChunkSize( out ushort size )
		{
		size = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.GetCodeCRC32, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// Big-endian: reply bytes 00 40 give 64.
			size = (ushort)(inblock[ 1 ]);
			size = (ushort)(size << 8);
			size = (ushort)(size | inblock[ 2 ]);
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Read Data chunk									
		public DeviceResult StartReadDataChunk( DataClass dataclass, byte segment, ushort address, uint nchunks )
		{
		logstartmethod();
		if (nchunks == 0)
			return DeviceResult.ParametersInvalid;
		byte[] inblock = null;
		uint inbytes, outbytes;
		// Layout: class byte, segment, big-endian address, big-endian 4-byte chunk count. The
		// chunks themselves are then read one at a time with ReadNextDataChunk.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.USBStartReadDataChunk, out outbytes, (byte)dataclass, segment, address, nchunks );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Read Next Data chunk
		public DeviceResult ReadNextDataChunk( byte[] databuffer, uint chunksize, int databufferoffset, byte[] chunkbuffer )
		{
		// Checks the destination before any I/O: the chunk must fit at databufferoffset.
		if ((databuffer == null) || (chunksize == 0))
			return DeviceResult.ParametersInvalid;
		if ((databufferoffset + chunksize) > databuffer.Length)
			return DeviceResult.ParametersInvalid;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.TransmitCANMessage, out outbytes );
        Interlock.WaitOne();
		// The status result is ignored; success depends only on the byte count. chunkbuffer has to
		// hold what Transaction returns, and its first byte is copied along with the rest.
		RENTEVANTransaction( outblock, outbytes, chunkbuffer, chunksize - 1, out inbytes );
        Interlock.ReleaseMutex();
		// Only an exact count of chunksize counts as success. Zero means NoResponse, and any other
		// count means ShortResponse.
		if (inbytes == chunksize){
			Buffer.BlockCopy( chunkbuffer, 0, databuffer, databufferoffset, (int)chunksize );
			return DeviceResult.Success;
		}else if (inbytes == 0)
			return DeviceResult.NoResponse;
		return DeviceResult.ShortResponse;
		}
		//--------------------------------------------------------------------------------
		//  Cancel Read Data chunk
		public DeviceResult CancelReadDataChunk()
		{
		logstartmethod();
		byte[] inblock = null;
		uint inbytes, outbytes;
		// Data-transfer class with the function code named RecieveCANMessage cancels the chunked
		// read.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolDataTransfer, MBEUSBRequestFunction.RecieveCANMessage, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Erase Code segment	
		public DeviceResult EraseCode( out ushort timeout )
		{
		timeout = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// The leading zero argument must be cast to byte or the formatter rejects it. The reply is
		// a big-endian 16-bit timeout value.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolCodeTransfer, MBEUSBRequestFunction.USBEraseCode, out outbytes, (byte)0 );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			timeout = (ushort)((inblock[ 1 ] << 8) + inblock[ 2 ]);
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Report Erasure Status	
		public DeviceResult GetCodeEraseStatus( out byte status )
		{
		status = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Code-transfer class with the function code named GetBootBlockIdentifier returns one
		// status byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolCodeTransfer, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success)
			status = inblock[ 1 ];
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Write Code chunk	
		public DeviceResult WriteCode( byte segment, ushort address, byte nbytes, byte[] code )
		{
		logstartmethod( segment, address, nbytes );
		byte[] inblock;
		uint inbytes, outbytes;
		// Layout: zero byte, segment, big-endian address, count, then the whole code array. That
		// is 7 bytes before the code, so at most 57 code bytes fit.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolCodeTransfer, MBEUSBRequestFunction.USBWriteCode, out outbytes, (byte)0, segment, address, nbytes, code );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Terminate code write
		public DeviceResult TerminateCodeWrite()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Code-transfer class with the function code named GetSupportedClasses ends a code write.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBProtocolCodeTransfer, MBEUSBRequestFunction.GetSupportedClasses, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Send Legacy Command		
		public DeviceResult SendLegacyCommand( ushort code, ushort holdtime, string str )
		{
		logstartmethod( code, holdtime, str );
		byte[] inblock;
		uint inbytes, outbytes;
		// Two big-endian ushorts followed by the raw string characters with no length byte. Up to
		// 58 characters fit.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBDeviceControl, MBEUSBRequestFunction.USBSendLegacyCommand, out outbytes, code, holdtime, str );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Command Status		
		public DeviceResult GetCommandStatus( ushort code, ushort holdtime, string str, out byte status )
		{
		status = 0;
		logstartmethod( code, holdtime, str );
		byte[] inblock;
		uint inbytes, outbytes;
		// Same payload as SendLegacyCommand with a different function code; the reply is one
		// status byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBDeviceControl, MBEUSBRequestFunction.USBGetCommandStatus, out outbytes, code, holdtime, str );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 1, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success)
			status = inblock[ 1 ];
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Send Virtual Mapping Knob Position		
		public DeviceResult SendVirtualMappingKnob( ushort position )
		{
		logstartmethod( position );
		byte[] inblock;
		uint inbytes, outbytes;
		// The knob position is sent as a big-endian ushort.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.USBDeviceControl, MBEUSBRequestFunction.USBSendVirtualMappingKnob, out outbytes, position );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Switch to RENTEVAN Protocol
		public DeviceResult SwitchToRENTEVANProtocol()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Sends three fixed character bytes after the header. SwitchToDefaultProtocol sends the
		// same three bytes with a different function code.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.ProtocolControl, MBEUSBRequestFunction.SwitchToRENTEVANProtocol, out outbytes, (byte)'*', (byte)'M', (byte)'!' );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Switch to Regular CAN Protocol
		public DeviceResult SwitchToDefaultProtocol()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Same three fixed bytes as SwitchToRENTEVANProtocol.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.ProtocolControl, MBEUSBRequestFunction.SwitchToDefaultProtocol, out outbytes, (byte)'*', (byte)'M', (byte)'!' );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Lock Down
		public DeviceResult LockDown()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Security class with the function code named GetIdentifier; no payload is expected back.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.GetIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Get Group Code
		public DeviceResult GetGroupSecurityCode( out string code )
		{
		code = null;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		// Reply byte 1 is the code length and the characters follow from byte 2. A reported length
		// of 0 leaves code null even though the request succeeded.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 62, out inbytes );
        Interlock.ReleaseMutex();
		int index;
		int len = 0;
		if (result == DeviceResult.Success){
			len = inblock[ 1 ];
			for (index = 0; index < len; index++)
				code += (char)inblock[ 2 + index ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Set Group Code
		public DeviceResult SetGroupSecurityCode( string code )
		{
		if ((code == null) || (code == ""))
			return DeviceResult.ParametersInvalid;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Sends the length byte and then the characters; at most 61 characters fit after the
		// length byte.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.SetGroupSecurityCode, out outbytes, (byte)code.Length, code );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Unlock Group
		public DeviceResult UnlockGroupSecurity( string code )
		{
		if ((code == null) || (code == ""))
			return DeviceResult.ParametersInvalid;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Same length-prefixed layout as SetGroupSecurityCode.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.UnlockGroupSecurity, out outbytes, (byte)code.Length, code );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}		
		//--------------------------------------------------------------------------------
		//  Unlock Protected Data Areas
		public DeviceResult UnlockProtectedDataAreas()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Security class with the function code named GetSupportedFunctions unlocks the protected
		// areas.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.GetSupportedFunctions, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Lock Protected Data Areas
		public DeviceResult LockProtectedDataAreas()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Security class with the function code named GetBillOfMaterialsNumber locks them again.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.SecurityControl, MBEUSBRequestFunction.GetBillOfMaterialsNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Output Test		
		public DeviceResult StartTestOutput( int holdtime, string command, out int actualholdtime )
		{
		actualholdtime = 0;
		if ((command == null) || (command == ""))
			return DeviceResult.ParametersInvalid;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Only the low 16 bits of holdtime are sent, high byte first. The command length and
		// characters follow.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.TestFunctions, MBEUSBRequestFunction.StartTestOutput, out outbytes, (byte)((holdtime >> 8) & 0xff), (byte)(holdtime & 0xff), (byte)(command.Length), command );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			// The device's actual hold time comes back as a big-endian 16-bit value: bytes 01 F4
			// give 500.
			actualholdtime = inblock[ 1 ] << 8;
			actualholdtime += inblock[ 2 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Complete Test Output
		public DeviceResult CompleteTestOutput( int timeout )
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Test-functions class with the function code named GetBootBlockIdentifier; the timeout
		// argument is not sent.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.TestFunctions, MBEUSBRequestFunction.GetBootBlockIdentifier, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start Test Input		
		public DeviceResult StartTestInput( byte mux, byte channel, out int testtime )
		{
		testtime = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Sends mux, channel and a zero byte; the reply is a big-endian test time.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.TestFunctions, MBEUSBRequestFunction.StartTestInput, out outbytes, mux, channel, (byte)0 );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 2, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			testtime = inblock[ 1 ] << 8;
			testtime += inblock[ 2 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Complete Maximum Minimum Test Input
		public DeviceResult CompleteMaxMinTestInput( int timeout, out ushort minseen, out ushort maxseen )
		{
		minseen = maxseen = 0;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.TestFunctions, MBEUSBRequestFunction.GetSupportedClasses, out outbytes );
        Interlock.WaitOne();
		// Four reply bytes: the minimum and maximum seen, each a big-endian ushort.
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 4, out inbytes );
        Interlock.ReleaseMutex();
		if (result == DeviceResult.Success){
			minseen = (ushort)(inblock[ 1 ] << 8);
			minseen += (ushort)inblock[ 2 ];
			maxseen = (ushort)(inblock[ 3 ] << 8);
			maxseen += (ushort)inblock[ 4 ];
			}
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Start CAN Message Capture
		public DeviceResult StartCANMessageCapture( CANMessageType msgtype, uint canid, ushort readtimeout )
		{
		// Rejects any message type with bit 0x10 set before any I/O.
		if (((byte)msgtype & 0x10) != 0)
			return DeviceResult.ParametersInvalid;
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Layout: type byte, 4-byte big-endian id, zero byte, 2-byte big-endian timeout.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.CANMessageCapture, MBEUSBRequestFunction.StartCANMessageCapture, out outbytes, (byte)msgtype, canid, (byte)0, readtimeout );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Stop CAN Message Capture
		public DeviceResult StopCANMessageCapture()
		{
		logstartmethod();
		byte[] inblock;
		uint inbytes, outbytes;
		// Capture class with the function code named GetSerialNumber stops the capture.
		byte[] outblock = FormatRENTEVANRequest( MBEUSBRequestClass.CANMessageCapture, MBEUSBRequestFunction.GetSerialNumber, out outbytes );
        Interlock.WaitOne();
		DeviceResult result = RENTEVANTransaction( outblock, outbytes, out inblock, 0, out inbytes );
        Interlock.ReleaseMutex();
		logdeviceresult( result );
		return result;
		}
		//--------------------------------------------------------------------------------
		//  Setup CAN Message Slot		
		public DeviceResult SetupCANMessageSlot( byte nport, byte ntx, byte nrx, uint txid, uint rxid )
		{
		// Clears the record first, so the slot properties hold values only after both messages
		// have been set up successfully.
		CANSlotTransmitId = 0;
		CANSlotReceiveId = 0;
		CANSlotPort = 0;
		CANSlotTransmitMessageIndex = 0;
		CANSlotReceiveMessageIndex = 0;
		// The transmit message is set up as Extended with interval 0. If the receive setup that
		// follows fails, this transmit message stays configured on the device.
		DeviceResult result = SetupCANMessage( nport, ntx, txid, CANMessageType.Extended, 0 );
		if (result != DeviceResult.Success)
			return result;
		result = SetupCANMessage( nport, nrx, rxid, CANMessageType.Recieve, 0 );
		if (result != DeviceResult.Success)
			return result;
		CANSlotTransmitId = txid;
		CANSlotReceiveId = rxid;
		CANSlotPort = nport;
		CANSlotTransmitMessageIndex = ntx;
		CANSlotReceiveMessageIndex = nrx;
		return DeviceResult.Success;
		}
		//--------------------------------------------------------------------------------
		//  Clear CAN Message Slot		
		public DeviceResult ClearCANMessageSlot( byte nport, byte ntx, byte nrx )
		{
		// Clears receive before transmit and stops at the first failure. The CANSlot properties
		// are left unchanged.
		DeviceResult result = ClearCANMessage( nport, nrx );
		if (result != DeviceResult.Success)
			return result;
		result = ClearCANMessage( nport, ntx );
		if (result != DeviceResult.Success)
			return result;
		return DeviceResult.Success;
		}
		//--------------------------------------------------------------------------------
		//  Get Number CAN Slots Allocated
		public int GetNumberCANSlotsAllocated()
		{
		return NumberCANSlotsAllocated;
		}
		//--------------------------------------------------------------------------------
		//  Write Block To Buffer uisng block write		
		public DeviceResult WriteBlockToBuffer( uint n, byte[] data, uint buffersize )
		{
		// Writes n bytes into the device buffer from offset 0 in pieces of 61. buffersize is only
		// compared with n.
		if ((n == 0) || (data == null) || (buffersize < n))
			return DeviceResult.ParametersInvalid;
		// The pointer reset is sent twice in a row; only the second result is checked.
		DeviceResult result = SetBufferPointer( 0 );
		result = SetBufferPointer( 0 );
		if (result != DeviceResult.Success)
			return result;
		// Splits the block into full pieces and a remainder: n = 200 gives 3 writes of 61 (183
		// bytes) and a trailing write of 17.
		uint fullwrites = n / 61;
		uint trailing = n % 61;
		uint index;
		uint inbufferoffset = 0;
		byte bytesdone;
		for (index = 0; index < fullwrites; index++){
			result = WriteDataToBuffer( 61, out bytesdone, data, inbufferoffset );
			if (result != DeviceResult.Success){
				// Overflow is accepted only on the last full write, and only when no trailing
				// bytes remain. With n = 122, an overflow on the second write still counts as
				// success.
				if ((result != DeviceResult.Overflow) || (index < (fullwrites - 1)) || (trailing > 0))
					return result;	//-----> failure unless overflow on last write and we dont have any trailing bytes
				}
			inbufferoffset += 61;
			}
		// The trailing write also accepts Overflow. The per-write byte counts in bytesdone are not
		// checked.
		if (trailing > 0){
			result = WriteDataToBuffer( (byte)trailing, out  bytesdone, data, inbufferoffset );
			if ((result != DeviceResult.Success) && (result != DeviceResult.Overflow))
				return result;	//-----> failure unless overflow on last write 
			}
		return DeviceResult.Success;
		}
		//--------------------------------------------------------------------------------
		//  Read Block From  Buffer		
		public DeviceResult ReadBlockFromBuffer( uint n, byte[] data, uint buffersize )
		{
		// Reads n bytes from the device buffer into data, using the same 61-byte split and pointer
		// reset as WriteBlockToBuffer.
		if ((n == 0) || (data == null) || (buffersize < n))
			return DeviceResult.ParametersInvalid;
		DeviceResult result = SetBufferPointer( 0 );
		result = SetBufferPointer( 0 );
		if (result != DeviceResult.Success)
			return result;
		uint fullwrites = n / 61;
		uint trailing = n % 61;
		uint index;
		uint inbufferoffset = 0;
		byte bytesdone;
		for (index = 0; index < fullwrites; index++){
			// Each read lands at the current offset; an Overflow is tolerated by the same rule as
			// in WriteBlockToBuffer.
			result = ReadDataFromBuffer( 61, out bytesdone, data, inbufferoffset );
			if (result != DeviceResult.Success){
				if ((result != DeviceResult.Overflow) || (index < (fullwrites - 1)) || (trailing > 0))
					return result;	//-----> failure unless overflow on last write and we dont have any trailing bytes
				}
			inbufferoffset += 61;
			}
		if (trailing > 0){
			result = ReadDataFromBuffer( (byte)trailing, out  bytesdone, data, inbufferoffset );
			if ((result != DeviceResult.Success) && (result != DeviceResult.Overflow))
				return result;	//-----> failure unless overflow on last write 
			}
		return DeviceResult.Success;
		}
		//--------------------------------------------------------------------------------
		//  Properties
		public byte[] SupportedClasses;
		/// <summary>
		/// Updated only by GetBufferSize, which sets it to 0 whenever that request fails.
		/// </summary>
		public ushort LastBufferSize;
		/// <summary>
		/// Subclasses set this when they open or close the port. -1 means closed.
		/// </summary>
		protected IntPtr PortHandle;
		/// <summary>
		/// Virtual so that a subclass can judge openness some other way. Every request checks it
		/// before sending.
		/// </summary>
		public virtual bool IsOpen
		{
			get
			{
			if (PortHandle.ToInt32() == -1)
				return false;
			return true;
			}
		}
		//--------------------------------------------------------------------------------
		//	CAN Slot and allocation
		public int NumberCANSlotsAllocated;
		/// <summary>
		/// Written by ReadSingleFrameTransaction, GetCodeDownloadProgress and
		/// GetDataTransferProgress whenever they succeed.
		/// </summary>
		public USBCANResult LastUSBCANResult;
		/// <summary>
		/// Only Reset and SetupCANMessageSlot change the slot properties within this class.
		/// </summary>
		public uint CANSlotTransmitId
		{
			get;
			protected set;
		}
		public uint CANSlotReceiveId
		{
			get;
			protected set;
		}
		public byte CANSlotPort
		{
			get;
			protected set;
		}
		public byte CANSlotTransmitMessageIndex
		{
			get;
			protected set;
		}
		public byte CANSlotReceiveMessageIndex
		{
			get;
			protected set;
		}
		/// <summary>
		/// Slot k uses CAN messages 2k+1 and 2k+2, so seven slots occupy messages 1 to 14.
		/// </summary>
		public static readonly int MaximumCANSlots = 7;
		//--------------------------------------------------------------------------------
		//	Segment Statistics
		public class SegmentReadStats
		{
			/// <summary>
			/// Minimums start at MaxValue so that the first sample always replaces them. A minimum
			/// that never gets a sample stays at MaxValue.
			/// </summary>
			public SegmentReadStats()
			{
				MinTimeBetweenData = double.MaxValue;
				MinTimeBetweenReads = double.MaxValue;
				MinDataRead = int.MaxValue;
			}
		/// <summary>
		/// Counters and timings are filled in by ReadSegmentCapture; time values are in
		/// milliseconds.
		/// </summary>
		public int NumberReadAttempts {get; set;}
		public int NumberReadsWithData {get; set;}
		public int NumberEmptyReads {get; set;}
		public double AverageTimeBetweenReads {get; set;}
		public double MinTimeBetweenReads {get; set;}
		public double MaxTimeBetweenReads {get; set;}
		public double AverageTimeBetweenData {get; set;}
		public double MinTimeBetweenData {get; set;}
		public double MaxTimeBetweenData {get; set;}
		public int TotalProcedureTime {get; set;}
		public int MinDataRead {get; set;}
		public int MaxDataRead {get; set;}
		//----------------------------------
		public override string ToString()
		{
			// Produces comma-separated label,value pairs, for example "#ReadAttempts,5,
			// #DataReads,3, #EmptyReads,2, ...".
			StringBuilder buffer = new StringBuilder();
			buffer.Append( "#ReadAttempts," );
			buffer.Append( NumberReadAttempts.ToString() );
			buffer.Append( ", #DataReads," );
			buffer.Append( NumberReadsWithData.ToString() );
			buffer.Append( ", #EmptyReads," );
			buffer.Append( NumberEmptyReads.ToString() );
			buffer.Append( ", AvgTimeBwReadsMs," );
			// Values of 1,000,000 ms or more print as "Timeout". This covers the MaxValue starting
			// value of fields that never got a sample.
			if (AverageTimeBetweenReads < 1000000)
				buffer.Append( String.Format( "{0:F02}", AverageTimeBetweenReads ) );
			else
				buffer.Append( "Timeout" );
			buffer.Append( ", AvgTimeBwDataMs," );
			if (AverageTimeBetweenData < 1000000)
				buffer.Append( String.Format( "{0:F02}", AverageTimeBetweenData ) );
			else
				buffer.Append( "Timeout" );
			buffer.Append( ", MinTimeBwReadsMs," );
			if (MinTimeBetweenReads < 1000000)
				buffer.Append( String.Format( "{0:F02}", MinTimeBetweenReads ) );
			else
				buffer.Append( "Timeout" );
			buffer.Append( ", MinTimeBwDataMs," );
			if (MinTimeBetweenData < 1000000)
				buffer.Append( String.Format( "{0:F02}", MinTimeBetweenData ) );
			else
				buffer.Append( "Timeout" );
			buffer.Append( ", MaxTimeBwReadsMs," );
			if (MaxTimeBetweenReads < 1000000)
				buffer.Append( String.Format( "{0:F02}", MaxTimeBetweenReads ) );
			else
				buffer.Append( "Timeout" );
			buffer.Append( ", MaxTimeBwDataMs," );
			if (MaxTimeBetweenData < 1000000)
				buffer.Append( String.Format( "{0:F02}", MaxTimeBetweenData ) );
			buffer.Append( ", TotalProcTimeMs," );
			// The total time is printed as a whole number of milliseconds.
			buffer.Append( String.Format( "{0}", TotalProcedureTime ) );
			buffer.Append( ", MinDataRead," );
			// MinDataRead is printed raw, so a capture with no data shows 2147483647.
			buffer.Append( MinDataRead.ToString() );
			buffer.Append( ", MaxDataRead," );
			buffer.Append( MaxDataRead.ToString() );
			return buffer.ToString();
			}
		}
		/// <summary>
		/// Static and shared by every USBDevice instance; ReadSegmentCapture replaces it at the
		/// start of each capture.
		/// </summary>
		public static SegmentReadStats SegmentReadStatistics = new SegmentReadStats();
		//--------------------------------------------------------------------------------
		//  CAN Device handling
		//-------------------
		//  AllocateSearchForCANDevice
		public bool AllocateSearchForCANDevice( CANIdRecord canid )
		{
			// Registers a CAN search for canid. It opens the port if needed, sets up a
			// transmit/receive slot on port 0, sets the baud rate, adds an MBECANDevice child and
			// raises the device-added event. It returns true if the search already exists, and
			// false when it is refused or the slot setup fails.
			if (canid == null)
				return false;
			//--------------------
			//  Abort if search already allocated
			if (IsCANSearchAllocated( canid ))
				return true;
			//--------------------
			//  Abort if no free CAN slots or not CAN interface
			if ((NumberCANSlotsAllocated == MaximumCANSlots) || ((Function & DeviceFunction.CANInterface) == 0) || ((Function & DeviceFunction.ECU) != 0))
				return false;
			//--------------------
			//  Need to open interface
			bool wasopen = IsOpen;
			// The port is opened only for the setup and closed again at the end if it was closed
			// before.
			if (!wasopen)
				Open();
			//--------------------
			//  Allocated CAN Slot
			byte txmsgno, rxmsgno;
			// The slot number is the current allocation count: the first search gets tx 1 and rx
			// 2, the third gets tx 5 and rx 6.
			rxmsgno = (byte)((NumberCANSlotsAllocated * 2) + 2);
			txmsgno = (byte)((NumberCANSlotsAllocated * 2) + 1);
			DeviceResult result;
			result = SetupCANMessageSlot( 0, txmsgno, rxmsgno, canid.TransmitId, canid.RecieveId );
			// On failure the open state is restored and the slot count stays the same.
			if (result != DeviceResult.Success){
				if (!wasopen)
					Close();
				return false;
				}
			//--------------------
			//  Create CAN Device
			MBECANDevice can = new MBECANDevice( this );
			// Status changes from the child are passed on through can_NewSearchStatus.
			can.NewSearchStatus += new NewSearchStatusHandler( can_NewSearchStatus );
			can.SetUSBInterface( this, 0, txmsgno, rxmsgno, canid.TransmitId, canid.RecieveId );
			can.Status = DeviceStatus.Searching;			
			can.Reacquire = canid.Reacquire;
			can.Request = canid;
			can.CANSpeed = canid.TargetSpeed;
			// The baud rate is set on port 0 after the slot exists; Default is sent as 500 kbps.
			// The result of SetCANBaud is not checked.
			if (canid.TargetSpeed != CANBaudRate.Default)
				SetCANBaud( 0, canid.TargetSpeed );
			else
				SetCANBaud( 0, CANBaudRate.At500kbps );
			//--------------------
			//  Restore opened state
			if (!wasopen)
				Close();
			//--------------------
			//  Add can device
			SubDevices.AddLast( can );
			// The count goes up only after the child has been added.
			NumberCANSlotsAllocated++;
			//--------------------
			//  Send message
			OnAutoSearchDeviceAdded( can );
			return true;
		}
		//-------------------
		//  IsCANSearchAllocated
		public bool IsCANSearchAllocated( CANIdRecord canid )
		{
			// Compares each CAN child's Request with == against canid. GetCANDeviceByRequest uses
			// Matches instead.
			if (canid == null)
				return false;
			// Walks the linked list by hand, looking only at CANDevice children.
			LinkedListNode<Device> index = SubDevices.First;
			while (index != null){
				if (index.Value is CANDevice){
					CANDevice can = (CANDevice)index.Value;
					if (can.Request == canid)
						return true;
					}
				index = index.Next;
				}
			return false;
		}
		//-------------------
		//  DeallocateSearchForCANDevice
		public bool DeallocateSearchForCANDevice( CANIdRecord canid )
		{
			// Removes the first CAN child whose Request equals canid and raises the removed event.
			// It returns at once, so removing during the walk is fine.
			if (canid == null)
				return false;
			LinkedListNode<Device> index = SubDevices.First;
			while (index != null){
				if (index.Value is CANDevice){
					CANDevice can = (CANDevice)index.Value;
					if (can.Request == canid){
						SubDevices.Remove( can );						
						OnAutoSearchDeviceRemoved( can );
						return true;
						}					
					}
				index = index.Next;
				}
			return false;
		}
		//-------------------
		//  GetCANDeviceByRequest
		public CANDevice GetCANDeviceByRequest( CANIdRecord canid )
		{
			// Returns the first CAN child whose Request.Matches(canid) is true, or null if none
			// matches.
			if (canid == null)
				return null;
			LinkedListNode<Device> index = SubDevices.First;
			while (index != null){
				if (index.Value is CANDevice){
					CANDevice can = (CANDevice)index.Value;
					if (can.Request.Matches( canid ))
						return can;					
					}
				index = index.Next;
				}
			return null;
		}
		//-------------------
		//  Delegate for messages from CAN devices
		protected void can_NewSearchStatus( Device dev, DeviceStatus oldstatus )
		{
			// Passes a child's status change up through this device's own event.
			OnNewSearchStatus( dev, oldstatus );
		}
		//--------------------------------------------------------------------------------
		//	 DeviceSearchProcedure
		public bool DeviceSearchProcedure()
		{
			//--------------------
			//  Open interface
			bool wasopen = IsOpen;
			// Polls each CAN child that is Searching, Reacquiring or Lost by reading its
			// identifier, and updates its status. Returns true when any child changed to acquired,
			// boot mode or lost.
			if (!wasopen)
				Open();
			//--------------------
			LinkedListNode<Device> index = SubDevices.First;
			MBECANDevice can;
			bool lostacquire;
			bool databack, first;
			string id, serialn;
			first = false;
			lostacquire = false;
			//--------------------
			//  Loop over devices
			while (index != null){
				// Every child is cast to MBECANDevice, so SubDevices must hold only that type or
				// the cast throws.
				can = (MBECANDevice)index.Value;
				// Children in any other status are skipped without being polled.
				if ((can.Status != DeviceStatus.Searching) && (can.Status != DeviceStatus.Reacquiring) && (can.Status != DeviceStatus.Lost)){
					index = index.Next;
					continue;
					}
				//-------------------
				//  Wait between devices
				if (first)
					Thread.Sleep( 50 );
				// first becomes true after the first polled child, so the 50 ms pause falls
				// between children and never before the first.
				first = true;
				//-------------------
				//  Read Id..Response means acquired
				DeviceResult result;
				// The child sends the identifier request itself; any non-success result is treated
				// as no reply.
				result = can.GetIdentifier( out id );
				if (result != DeviceResult.Success){
					//-------------------
					//	If not and it WAS acquired - tell base and update status
					if ((can.Status == DeviceStatus.Acquired) || (can.Status == DeviceStatus.Reacquiring)){
						// Of the statuses that reach this point, only Reacquiring passes the
						// check, so a Reacquiring child that does not answer becomes Lost.
						lostacquire = true;
						can.SetNewSearchStatus( DeviceStatus.Lost );
						}						
					index = index.Next;
					continue;
				}else{
					//-------------------
					//  Response means we are acquired
					databack = false;
					//-------------------
					//  In boot mode
					if (id.Length > 2)
						if (id[1] == '8')
							databack = true;
					//-------------------------					
					//  Acquired from searching
					if (can.Status != DeviceStatus.Reacquiring){
						// The serial number and boot-block id are both read into the same local
						// variable, and both values are thrown away here.
						can.GetSerialNumber( out serialn );
						can.GetBootBlockIdentifier( out serialn );
						//-------------------------
						//  Set status by boot mode
						if (!databack)
							can.SetNewSearchStatus( can.Reacquire ? DeviceStatus.Reacquiring : DeviceStatus.Acquired );
						else
							can.SetNewSearchStatus( DeviceStatus.BootMode );
						//-------------------------
						//  Set props and update status
						can.Function = DeviceFunction.ECU;
						// A child that answers while Reacquiring keeps that status and does not
						// count as a change. A second identifier character of '8' (with more than
						// two characters) marks boot mode.
						lostacquire = true;
						}
					//-------------------------
					index = index.Next;
					}
				}
			//--------------------
			//	Close if it was closed
			if (!wasopen)
				Close();
			// The port is closed again above if this call opened it.
			return lostacquire;
			}
		//--------------------------------------------------------------------------------
		//  Util Methods
		//--------------
		//  Log Bytes
		protected void logbytes( string text, byte[] data, uint nexpected, uint nbytes )
		{
			// Does nothing unless EnableByteLogging is set.
			if (!EnableByteLogging)
				return;
			string dstring;
			// Example: BusIndex 1, text " RX ", 3 of 8 bytes gives "USB1 RX 3/8  01 41 0A   .A.".
			// Bytes below 32 show as dots in the text column.
			if (nexpected > 1)
				dstring = "USB" + BusIndex.ToString() + text + nbytes + "/" + nexpected + "  ";			
			else
				dstring = "USB" + BusIndex.ToString() + text + "  ";			
			string hstring = "";
			string cstring = "";
			for (int index = 0; index < nbytes; index++){
				hstring += String.Format( "{0:X02} ", data[ index ] );
				if (data[ index ] >= 32)
					cstring += (char)data[ index ];
				else
					cstring += '.';
				}
			dstring += hstring;
			dstring += "  ";
			dstring += cstring;
			CoreEvents.Log.Add( CoreEvents.CommonEventType.CommsByteData, dstring );
			}

		//===============================================================================
        public void AssignUSBDeviceFunction()
		{
		// Builds Function from the SupportedClasses bits, so GetSupportedClasses must have
		// succeeded first. For example, first byte 0x1F and second byte 0x00 give CANInterface and
		// DataLogger.
		Function = DeviceFunction.None;
		//-------------------
		//	Can Controlller interface or ARM CM3 ECU
		if ((SupportedClasses[ 0 ] & 0x1E) == 0x1E)
			Function |= DeviceFunction.CANInterface;
		//-------------------	
		//	Data Logger
		if ((SupportedClasses[ 0 ] & 0x01) == 0x01)
			Function |= DeviceFunction.DataLogger;
		//-------------------	
		//	ECU
		if ((SupportedClasses[ 1 ] & 0x40) == 0x40)
			Function |= DeviceFunction.ECU;
		//-------------------
		}
		//===============================================================================
        //  HasHighSpeedTransferSupport
        public bool HasHighSpeedTransferSupport()
		{
			// Tests bit 1 of the second SupportedClasses byte; it is false until
			// GetSupportedClasses has filled the array.
			if ((SupportedClasses[ 1 ] & 0x2) == 0x2)
				return true;
		return false;
		}
		//--------------------------------------------------------------------------------
		//  Virtual Methods
		//-------------------
	    public abstract bool Transaction( byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes );

		}


	}
