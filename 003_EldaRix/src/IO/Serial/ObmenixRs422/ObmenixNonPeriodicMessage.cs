/*
 * Builds the 7-byte non-periodic frame, which carries two one-byte enum fields: ignition check
 * mode at offset 3 and engine kill mode at offset 4. The simulator sends it only when
 * SendNonPeriodic is called, so changes made through the setters, which refresh the CRC, wait for
 * that call.
 */
namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// OBMENIX Non Periodic Message
    /// </summary>
    public class ObmenixNonPeriodicMessage : ObmenixBaseMessage
    {
        public override int MessageSize
        {
            get { return 7; }
        }

        public override int MessageId
        {
            get { return 1; }
        }

        #region Easy access to named fields

        /// <summary>
        /// Ignition Check Mode
        /// </summary>
        public ObmenixIgnitionCheckMode IgnitionCheckMode
        {
            get
            {
                return (ObmenixIgnitionCheckMode)DataBytes[3];
            }
            set
            {
                DataBytes[3] = (byte)value;
                UpdateCrc();
            }
        }

        /// <summary>
        /// Engine Kill Mode
        /// </summary>
        public ObmenixEngineKillMode EngineKillMode
        {
            get
            {
                return (ObmenixEngineKillMode)DataBytes[4];
            }
            set
            {
                DataBytes[4] = (byte)value;
                UpdateCrc();
            }
        }

        #endregion

        public ObmenixNonPeriodicMessage()
        {
            DataBytes[0] = 0x96;
            DataBytes[1] = (byte)MessageId;
            // Two payload bytes: 3 header bytes + 2 + 2 = 7 = MessageSize.
            DataBytes[2] = 0x02;
            UpdateCrc();
        }
    }
}
