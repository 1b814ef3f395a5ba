/*
 * Holds one CAN id pair with the speed wanted for it. The pair is filled either directly or from a
 * channel number through CANDevice.RENTEVANChannelToCANIds, and Matches counts two records as
 * equal only when both ids and the speed agree.
 */
using System.Dynamic;

namespace EldaRix.IO.CAN {
    /// <summary>
    /// Small class to hold CAN communication ids.
    /// </summary>
    public class CANIdRecord {
	
        public uint			TransmitId;
        public uint			RecieveId;
        public bool			Reacquire;
        public CANDevice	AllocatedDevice;
		
        public CANBaudRate	TargetSpeed;

        public CANIdRecord() {
            TargetSpeed = CANBaudRate.Default;
        }
		
        public void SetIds(uint tx, uint rx) {
            TransmitId = tx;
            RecieveId = rx;
        }
		
        public void SetRENTEVANIds(byte channel) {
            // The conversion's result is not checked, so a channel above 15 leaves both ids at
            // zero.
            CANDevice.RENTEVANChannelToCANIds(channel, out TransmitId, out RecieveId); 		
        }

		public static CANIdRecord GetRecordForMBECAN(byte channel, CANBaudRate speed) {
			CANIdRecord r = new CANIdRecord();
			r.SetRENTEVANIds(channel);
			r.TargetSpeed = speed;
			return r;
        }

        public bool Matches(CANIdRecord other) {
			if (other == null)
				return false;
			
            // Speeds are compared with ==, so Default and At500kbps differ here even though
            // CANDevice.AreCANSpeedsEquivalent accepts them as equal.
            if (other.TransmitId == this.TransmitId &&
                other.RecieveId == this.RecieveId &&
	            other.TargetSpeed == this.TargetSpeed)
                return true;

            return false;
        }
    };
}
