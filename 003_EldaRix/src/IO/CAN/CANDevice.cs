/*
 * Shared base for devices reached over CAN. It keeps the device's transmit and receive id pair and
 * its bus speed, and Reset returns them to zero, CANBaudRate.Default and a null request. Static
 * helpers convert between a channel of 0 to 15 and an id pair by adding the channel into fixed
 * base ids, and the instance helpers decode the device's own pair back to a channel or a name.
 * Every communication method here returns DeviceResult.NoSupport, so a derived device overrides
 * only what its protocol implements.
 */
using System.IO.Ports;

namespace EldaRix.IO.CAN {
/// <summary>
/// Base class for all devices which have access to CAN ids.
/// </summary>
public abstract class CANDevice: Device {

	/// <summary>
	/// Reset sets this to null; no method in this class reads it, since id matching uses
	/// InterfaceTxId and InterfaceRxId.
	/// </summary>
	public CANIdRecord	Request;

	// Fields
	
	protected	uint			InterfaceTxId;
	protected	uint 			InterfaceRxId;
	protected	CANBaudRate 	m_canspeed;

	// Constructor

	public CANDevice(Device parent) : base (parent) { Reset(); }

	public override void Reset() {
		base.Reset();
		InterfaceTxId = 0;
		InterfaceRxId = 0;
		m_canspeed = CANBaudRate.Default;
		Request = null;
	}

	// Properties

	public virtual CANBaudRate CANSpeed {
		get {
			return m_canspeed;
		}
		set {
			m_canspeed =  value;
		}
	}
	
	/// <summary>
	/// Two speeds count as equal when identical, or when one is Default and the other At500kbps;
	/// Default against any other rate is unequal.
	/// </summary>
	public static bool AreCANSpeedsEquivalent(CANBaudRate a, CANBaudRate b) {
		if (a == b)
			return true;
		
		if ((a == CANBaudRate.Default && b == CANBaudRate.At500kbps) ||
			(a == CANBaudRate.At500kbps && b == CANBaudRate.Default))
			return true;
		
		return false;
	}

	// Some utility functions
	
	public static bool RENTEVANChannelToCANIds(byte channel, out uint txid, out uint rxid) {
		
		// Both outputs are zeroed first, since C# requires out values on every path, so a rejected
		// channel returns false with ids of zero.
		txid = rxid = (uint)0;
		
		// The channel must fit in four bits, 0 to 15, so adding it into the base ids cannot carry
		// into their other bits.
		if (channel > 0xF) return false;
		
		txid = (uint)0x0CBE1001;
		rxid = (uint)0x0CBE0110;

		// The channel lands in bits 8 to 11 of the transmit id and bits 0 to 3 of the receive id,
		// where both base values hold zero. For channel 3, txid becomes 0x0CBE1001 + 0x300 =
		// 0x0CBE1301 and rxid becomes 0x0CBE0110 + 3 = 0x0CBE0113.
		txid = txid + ((uint)channel << 8);
		rxid = rxid + ((uint)channel);
		
		return true;
	}

	public static bool CANIdsToRENTEVANChannel(uint txid, uint rxid, out byte channel) {
		
		channel = 0;
		
		// Each test only requires every bit of the base id to be set, and extra set bits pass. For
		// example, 0x0CBE1301 & 0x0CBE1001 gives 0x0CBE1001, so that id is accepted.
		if ((txid & 0x0CBE1001) != 0x0CBE1001) return false;
		
		if ((rxid & 0x0CBE0110) != 0x0CBE0110) return false;
		
		// The channel is read from the receive id alone; for rxid 0x0CBE0113, 0x0CBE0113 & 0xF =
		// 3.
		channel = (byte)(rxid & 0xF);
		
		return true;
	}
	
	public bool MatchesCANRequest(CANIdRecord request) {
		// A null request never matches. Otherwise only the two ids are compared, not TargetSpeed,
		// unlike CANIdRecord.Matches.
		if (request == null) return false;
		return MatchesCANRequest(request.TransmitId, request.RecieveId);
	}
	
	public bool MatchesCANRequest(uint txid, uint rxid) {
		if (InterfaceTxId == txid && InterfaceRxId == rxid)
			return true;
		
		return false;
	}
	
	public bool GetRENTEVANChannel(out byte channel) {
		channel = 0;
		// Returns false when the interface ids lack the base bits, as after Reset; channel is then
		// 0.
		if (!CANIdsToRENTEVANChannel(InterfaceTxId, InterfaceRxId, out channel))
			return false;

		return true;
	}
	
	public string GetRENTEVANChannelName() {
		byte channel;
		if (!CANIdsToRENTEVANChannel(InterfaceTxId, InterfaceRxId, out channel))
			return null;

		// Builds the name from the decoded channel, so channel 3 gives "CAN3". A null return means
		// the ids held no channel.
		return string.Format("CAN{0}", channel);
	}

	
	// Communications Functions

	public virtual DeviceResult GetIdentifier(out string id) {
		// Like every communication method below, this default sets its out values to null or zero
		// and reports DeviceResult.NoSupport. Callers must check the result before using any
		// output.
		id = null;
		return DeviceResult.NoSupport;		
	}

	public virtual DeviceResult GetBootBlockIdentifier(out string id) {
		id = null;
		return DeviceResult.NoSupport;		
	}

	public virtual DeviceResult GetSerialNumber(out string serial) {
		serial = null;
		return DeviceResult.NoSupport;		
	}

	public virtual DeviceResult GetBillOfMaterialsNumber(out string bom) {
		bom = null;
		return DeviceResult.NoSupport;		
	}

	public virtual DeviceResult GetRealtimeData
		(byte page, byte nbytes, byte[] addresses, byte[] readdata, 
		ushort timeout) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult EraseCode(byte cpumask) {
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult DownloadCodeLine(byte cpumask, byte segment
		, byte nbytes, ushort address, byte[] code) {
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult TerminateCodeDownload() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult DownloadCodeBuffer(byte cpumask, byte segment
		, ushort nbytes, ushort address, uint timeout) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult UploadDataBuffer(DataClass dataclass, byte segment
		, ushort nbytes, ushort address, uint timeout) {
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult DownloadDataBuffer(DataClass dataclass, byte segment
		, ushort nbytes, ushort address, uint timeout) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult TerminateDataDownload() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult TestOutput(ushort outputid, ushort holdtime) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult TestInput(byte muxchannel, byte analogchannel
		, out ushort minseen, out ushort maxseen) {
		minseen = maxseen = 0;
		return DeviceResult.NoSupport;		
	}

	public virtual DeviceResult StartTestOutput(ushort outputid, ushort holdtime, out ushort timeout) {
		timeout = 0;
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult CompleteTestOutput(ushort timeout) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult StartTestInput(byte muxchannel, byte analogchannel
		, out ushort timeout) {
		timeout = 0;
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult CompleteTestInput(ushort timeout
		, out ushort minseen, out ushort maxseen) {
		minseen = maxseen = 0;
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult ECUFunction(ushort functioncode, string functionstring) {
		return DeviceResult.NoSupport;
	}

	/// <summary>
	/// The string, ushort and uint overloads are chosen by argument type. A derived class that
	/// overrides one still returns NoSupport from the others, and the bill of materials setters
	/// work the same way.
	/// </summary>
	public virtual DeviceResult SetSerialNumber(string serial) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetSerialNumber(ushort serial) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetSerialNumber(uint serial) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetBillOfMaterialsNumber(string bom) {
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult SetBillOfMaterialsNumber(ushort bom) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetBillOfMaterialsNumber(uint bom) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SendUnlockCode(string unlock) {
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult UnlockProtectedData() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult LockProtectedData() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetVirtualMappingKnob(ushort value) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult GetCustomerSoftwareLevel(out uint level) {
		level = 0;
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult GetDataLoggerProperties
		(out byte type, out uint capacity
		, out byte channels, out byte conditions
		, out byte parameter1, out byte parameter2
		, out ushort headersize) {

		// One chained assignment zeroes the five byte outputs; capacity and headersize have other
		// types and are set separately.
		type = channels = conditions = parameter1 = parameter2 = 0;
		capacity = 0;
		headersize = 0;
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult GetLoggingSystemStatus
		(out byte status
		, out uint bytesused, out uint currentaddress) {
		
		bytesused = currentaddress = 0;
		status = 0;
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult StartLogging() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult StopLogging() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult ClearLogging() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult StartHighSpeedUpload(DataClass dataclass
		, ushort startsegment, ushort numbersegments) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult CancelHighSpeedUpload() {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetBaudRate(CANBaudRate bitrate) {
		// Default is a do-nothing NULL function -- no support on protocol
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult ReturnToDefaultBaudRate() {
		// Default is a do-nothing NULL function -- no support on protocol
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult SetRealtimeClock
		(ushort year, byte month, byte day
		, byte hour, byte minute, byte second
		, ushort millisecond) {
		// Default is a do-nothing NULL function -- no support on protocol
		return DeviceResult.NoSupport;
	}
	
	public virtual DeviceResult ReadDiskLoggerFileHeader(uint nfile, byte[] header) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult StartDiskLoggerFileRead(uint filenumber) {
		return DeviceResult.NoSupport;
	}

	public virtual DeviceResult CancelDiskLoggerFileRead() {
		return DeviceResult.NoSupport;
	}

}
}
