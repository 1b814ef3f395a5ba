/*
 * Builds the 26-byte low-rate frame that the simulator sends on every fourth timer tick: a
 * three-byte header set in the constructor, 21 payload bytes at offsets 3 to 23, and two bytes
 * after them. Fields are packed with no padding, so the float at 14 directly follows the ushort at
 * 12. Each setter writes through the base conversion helpers and then calls UpdateCrc, so the
 * frame stays ready to send.
 */
namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// OBMENIX Low Rate Periodic Message
    /// </summary>
    public class ObmenixLowRatePeriodicMessage : ObmenixBaseMessage
    {
        public override int MessageSize
        {
            get { return 26; }
        }

        public override int MessageId
        {
            get { return 2; }
        }

        #region Easy access to named fields

        /// <summary>
        /// Power Setting Mode
        /// </summary>
        public ObmenixPowerSettingMode PowerSettingMode
        {
            get
            {
                // Byte 3 is the only one-byte field; the four-byte floats and two-byte ushorts
                // start at offset 4.
                return (ObmenixPowerSettingMode)DataBytes[3];
            }
            set
            {
                DataBytes[3] = (byte)value;
                UpdateCrc();
            }
        }

        /// <summary>
        /// Barometric Pressure
        /// </summary>
        public float BaroPressure
        {
            get
            {
                return messagebytestofloat(4);
            }
            set
            {
                floattomessagebytes(value, 4);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Serial Number
        /// </summary>
        public float SerialNumber
        {
            get
            {
                // Held as a 4-byte float rather than an integer, so whole numbers above 16777216
                // cannot all be represented exactly.
                return messagebytestofloat(8);
            }
            set
            {
                floattomessagebytes(value, 8);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Air Vehicle Tail Number
        /// </summary>
        public ushort AirVehicleTailNumber
        {
            get
            {
                return messagebytestoushort(12);
            }
            set
            {
                ushorttomessagebytes(value, 12);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Air Temperature
        /// </summary>
        public float AirTemperature
        {
            get
            {
                return messagebytestofloat(14);
            }
            set
            {
                floattomessagebytes(value, 14);
                UpdateCrc();
            }
        }

        /// <summary>
        /// GPS Week
        /// </summary>
        public ushort GPSWeek
        {
            get
            {
                return messagebytestoushort(18);
            }
            set
            {
                ushorttomessagebytes(value, 18);
                UpdateCrc();
            }
        }

        /// <summary>
        /// GPS Time of Week
        /// </summary>
        public float GPSTimeOfWeek
        {
            get
            {
                return messagebytestofloat(20);
            }
            set
            {
                floattomessagebytes(value, 20);
                UpdateCrc();
            }
        }

        #endregion

        public ObmenixLowRatePeriodicMessage()
        {
            DataBytes[0] = 0x96;
            DataBytes[1] = 0x02;
            // 0x15 = 21 payload bytes, and 3 + 21 + 2 = 26 = MessageSize; byte 1 matches MessageId
            // 2.
            DataBytes[2] = 0x15;
            UpdateCrc();
        }
    }
}
