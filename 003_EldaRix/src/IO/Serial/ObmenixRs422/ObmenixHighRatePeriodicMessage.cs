/*
 * Builds the 17-byte high-rate frame: three header bytes set in the constructor, three 4-byte
 * floats at offsets 3, 7 and 11, and two bytes after them. Every setter rewrites its bytes and
 * then calls UpdateCrc, so the buffer stays ready for the simulator's timer, which sends it on
 * every tick.
 */
namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// OBMENIX High Rate Periodic Message
    /// </summary>
    public class ObmenixHighRatePeriodicMessage : ObmenixBaseMessage
    {
        public override int MessageSize
        {
            get { return 17; }
        }

        public override int MessageId
        {
            get { return 3; }
        }

        #region Easy access to named fields

        /// <summary>
        /// Throttle Command / Set pt / Power Lever Angle
        /// </summary>
        public float ThrottleCommand
        {
            get
            {
                return messagebytestofloat(3);
            }
            set
            {
                floattomessagebytes(value, 3);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Throttle Report
        /// </summary>
        public float ThrottleReport
        {
            get
            {
                return messagebytestofloat(7);
            }
            set
            {
                floattomessagebytes(value, 7);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Bus Voltage
        /// </summary>
        public float BusVoltage
        {
            get
            {
                return messagebytestofloat(11);
            }
            set
            {
                floattomessagebytes(value, 11);
                UpdateCrc();
            }
        }

        #endregion

        public ObmenixHighRatePeriodicMessage()
        {
            DataBytes[0] = 0x96;
            DataBytes[1] = 0x03;
            // The third header byte is the payload length: 0x0C = 12 bytes for the three floats,
            // and 3 + 12 + 2 = 17 = MessageSize.
            DataBytes[2] = 0x0C;
            UpdateCrc();
        }
    }
}
