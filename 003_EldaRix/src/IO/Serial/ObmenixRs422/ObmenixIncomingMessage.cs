/*
 * Decodes and encodes the fixed layout of frames received from the device. Each property reads or
 * writes raw DataBytes at a fixed offset and scales them where needed, and every setter calls
 * UpdateCrc after its change. The frame length depends on the protocol given to the constructor,
 * and the simulator uses it to size each read. A second layer reaches the same fields by name or
 * by ObmenixIncomingMessageVariable. Names resolve case-insensitively to enum values,
 * GetVariableDataType gives the natural form of each value, and GetVariableValue returns it as a
 * double, a long and a string at once.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// OBMENIX Incoming Message
    /// </summary>
    public class ObmenixIncomingMessage : ObmenixBaseMessage
    {
        /// <summary>
        /// Fixed at construction; it alone decides MessageSize.
        /// </summary>
        public readonly DalreTorProtocol Protocol;

        /// <summary>
        /// TwinRotor frames are 56 bytes, RevisionJ frames 53, and any other protocol 49.
        /// </summary>
        public override int MessageSize
        {
            get
            {
                switch (Protocol)
                {
                    case DalreTorProtocol.TwinRotor:
                        return 56;

                    case DalreTorProtocol.RevisionJ:
                        return 53;

                    default:
                        return 49;
                }
            }
        }

        /// <summary>
        /// 16 for every protocol.
        /// </summary>
        public override int MessageId
        {
            get { return 16; }
        }

        #region Easy access to named fields

        /// <summary>
        /// Fuel Level Right
        /// </summary>
        public float FuelLevelRight
        {
            // Unsigned 16-bit raw value at offset 3 in 0.005 steps: raw 2000 reads as 10.0, and
            // the largest value is 65535 × 0.005 = 327.675.
            get
            {
                ushort raw = messagebytestoushort(3);
                return raw * 0.005f;
            }
            set
            {
                // The scaled value is stored as a ushort, matching what the getter reads from
                // these bytes.
                float raw = value / 0.005f;
                // The cast truncates, so 10.004 / 0.005 = 2000.8 stores 2000 and reads back as
                // 10.0.
                ushorttomessagebytes((ushort)raw, 3);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Fuel Level Left
        /// </summary>
        public float FuelLevelLeft
        {
            // Same encoding as FuelLevelRight, at offset 5.
            get
            {
                ushort raw = messagebytestoushort(5);
                return raw * 0.005f;
            }
            set
            {
                float raw = value / 0.005f;
                ushorttomessagebytes((ushort)raw, 5);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Fuel Consumption
        /// </summary>
        public float FuelConsumption
        {
            // Unsigned 32-bit raw value at offsets 7–10 in 0.00001 steps: raw 150000 reads as 1.5.
            get
            {
                uint raw = messagebytestouint(7);
                return (float)raw * 0.00001f;
            }
            set
            {
                // The quotient is truncated to a whole count of 0.00001 units before it is stored.
                float raw = value / 0.00001f;
                uinttomessagebytes((uint)raw, 7);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Cylinder Temperature
        /// </summary>
        public short CylinderTemperature
        {
            // Bytes 11–12 are read unsigned and reinterpreted as signed, so raw 0xFFF6 reads as
            // −10.
            get
            {
                short raw = (short)messagebytestoushort(11);
                return raw;
            }
            set
            {
                // The cast to ushort keeps the two's-complement bits, so −10 is stored as 0xFFF6.
                ushorttomessagebytes((ushort)value, 11);
                UpdateCrc();
            }
        }

        public string CylinderTemperatureText
        {
            get
            {
                // F00 formats fixed-point with no decimals, so −10 gives -10 °C.
                return String.Format("{0:F00} °C", CylinderTemperature);
            }
        }

        /// <summary>
        /// Air Temperature
        /// </summary>
        public float AirTemperature
        {
            // Signed raw value at offset 13 in 0.5 steps: raw 0xFFFB (−5) reads as −2.5.
            get
            {
                short raw = (short)messagebytestoushort(13);
                return (float)(((double)raw) * 0.5);
            }
            set
            {
                // Converted to short before ushort so negative values keep their sign bits: −2.5
                // becomes −5 and is stored as 0xFFFB. Remainders smaller than one 0.5 step are
                // truncated toward zero.
                float raw = (float)(value / 0.5);
                ushorttomessagebytes((ushort)((short)raw), 13);
                UpdateCrc();
            }
        }

        public string AirTemperatureText
        {
            get
            {
                // One decimal place, matching the 0.5 resolution, such as -2.5 °C.
                return String.Format("{0:F01} °C", AirTemperature);
            }
        }

        /// <summary>
        /// Raw Rotor Out Temperature (Hw)
        /// </summary>
        public short RawRotorOutTemperature
        {
            // Signed 16-bit value at offset 15, unscaled.
            get
            {
                short raw = (short)messagebytestoushort(15);
                return raw;
            }
            set
            {
                ushorttomessagebytes((ushort)value, 15);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Engine Speed
        /// </summary>
        public ushort EngineSpeed
        {
            get
            {
                // Unsigned 16-bit value at offset 17, unscaled.
                ushort raw = messagebytestoushort(17);
                return raw;
            }
            set
            {
                ushorttomessagebytes(value, 17);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Ignition Check Mode
        /// </summary>
        public ObmenixIgnitionCheckMode IgnitionCheckMode
        {
            get
            {
                // The single byte at offset 19 is cast straight to the enum; a byte with no
                // matching member still gives an enum value, which prints as its number.
                return (ObmenixIgnitionCheckMode)DataBytes[19];
            }
            set
            {
                DataBytes[19] = (byte)value;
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
                // Unsigned raw value at offset 20 in steps of 2: raw 50 reads as 100.
                ushort raw = messagebytestoushort(20);
                return (float)(((double)raw) * 2.0);
            }
            set
            {
                // Halving and truncating makes odd values lose 1: 101 stores 50 and reads back as
                // 100.
                float raw = (float)(value / 2.0);
                ushorttomessagebytes((ushort)raw, 20);
                UpdateCrc();
            }
        }

        public string BaroPressureText
        {
            get
            {
                return String.Format("{0:F0} kPa", BaroPressure);
            }
        }

        /// <summary>
        /// Trouble Codes
        /// </summary>
        public byte[] TroubleCodes
        {
            // Returns a new 10-byte copy of bytes 22–31, so changing the returned array leaves the
            // message unchanged.
            get
            {
                byte[] o = new byte[10];

                for (int i = 0; i < 10; i++)
                {
                    o[i] = DataBytes[i + 22];
                }

                return o;
            }
            set
            {
                // Copies the first 10 elements of value. A shorter array throws
                // IndexOutOfRangeException partway, after some bytes are written and before
                // UpdateCrc runs.
                for (int i = 0; i < 10; i++)
                {
                    DataBytes[i + 22] = value[i];
                }

                UpdateCrc();
            }
        }

        /// <summary>
        /// ECU Serial Number
        /// </summary>
        public string ECUSerialNumber
        {
            // Eight bytes at 32–39 read as characters. Any byte below 32 shows as '.', so the
            // result is always 8 characters long.
            get
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < 8; i++)
                {
                    if (DataBytes[(32 + i)] >= 32)
                    {
                        sb.Append((char)DataBytes[32 + i]);
                    }
                    else
                    {
                        sb.Append('.');
                    }
                }

                return sb.ToString();
            }
            set
            {
                for (int i = 0; i < 8; i++)
                {
                    // Stores the low byte of each character, so value needs at least 8 characters.
                    // A '.' shown for a control byte writes back as 0x2E, not the original byte.
                    DataBytes[(32 + i)] = (byte)value[i];
                }

                UpdateCrc();
            }
        }

        /// <summary>
        /// ECU Software Version
        /// </summary>
        public ushort ECUSoftwareVersion
        {
            get
            {
                // This and the next two properties are unscaled unsigned 16-bit fields at offsets
                // 40, 42 and 44.
                ushort raw = messagebytestoushort(40);
                return raw;
            }
            set
            {
                ushorttomessagebytes(value, 40);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Engine Serial Number
        /// </summary>
        public ushort EngineSerialNumber
        {
            get
            {
                ushort raw = messagebytestoushort(42);
                return raw;
            }
            set
            {
                ushorttomessagebytes(value, 42);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Engine Hours
        /// </summary>
        public ushort EngineHours
        {
            get
            {
                ushort raw = messagebytestoushort(44);
                return raw;
            }
            set
            {
                ushorttomessagebytes(value, 44);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Battery Voltage
        /// </summary>
        public float BatteryVoltage
        {
            get
            {
                // One byte in 0.2 V steps, so raw 140 reads as 28.0; byte 47 is SystemFuelPressure.
                return (float)DataBytes[46] * 0.2f;
            }
            set
            {
                DataBytes[46] = (byte)(value / 0.2f);
                UpdateCrc();
            }
        }

        /// <summary>
        /// System Fuel Pressure
        /// </summary>
        public float SystemFuelPressure
        {
            get
            {
                // Byte 47 in 0.5 steps: raw 6 reads as 3.0, up to 127.5.
                return (float)DataBytes[47] * 0.5f;
            }
            set
            {
                DataBytes[47] = (byte)(value / 0.5f);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Fuel Pump Speed
        /// </summary>
        public float FuelPumpSpeed
        {
            get
            {
                // Byte 48 in steps of 50: raw 40 reads as 2000, up to 255 × 50 = 12750. The setter
                // truncates, so 2049 stores 40.
                return (float)DataBytes[48] * 50.0f;
            }
            set
            {
                DataBytes[48] = (byte)(value / 50.0f);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Fuel Pressure Control Variable
        /// </summary>
        public float FuelPressureControlVariable
        {
            get
            {
                // Byte 49 returned as a float with no scaling; the setter drops any fraction.
                return (float)DataBytes[49];
            }
            set
            {
                DataBytes[49] = (byte)value;
                UpdateCrc();
            }
        }

        /// <summary>
        /// Throttle Site
        /// </summary>
        public float ThrottleSite
        {
            get
            {
                // Byte 50 in 0.1 steps: raw 255 reads as 25.5.
                return (float)DataBytes[50] * 0.1f;
            }
            set
            {
                DataBytes[50] = (byte)(value / 0.1f);
                UpdateCrc();
            }
        }

        /// <summary>
        /// Oil Level
        /// </summary>
        public float OilLevel
        {
            get
            {
                // Byte 51, unscaled like byte 49.
                return (float)DataBytes[51];
            }
            set
            {
                DataBytes[51] = (byte)value;
                UpdateCrc();
            }
        }

        /// <summary>
        /// FT Report
        /// </summary>
        public short FTReport
        {
            get
            {
                // Bytes 52–53 as a signed 16-bit value, the last field in the layout.
                short raw = (short)messagebytestoushort(52);
                return raw;
            }
            set
            {
                ushorttomessagebytes((ushort)value, 52);
                UpdateCrc();
            }
        }

        #endregion

        /// <summary>
        /// Only records the protocol and writes no header or CRC, since the buffer is filled by
        /// reading a frame.
        /// </summary>
        public ObmenixIncomingMessage(DalreTorProtocol protocol)
        {
            Protocol = protocol;
        }

        #region Enumeration of available variables

        /// <summary>
        /// List of variable names
        /// </summary>
        protected static string[] m_variablenames;

        /// <summary>
        /// Caches the enum names in upper case, in the order Enum.GetNames returns them, which is
        /// by underlying value.
        /// </summary>
        static ObmenixIncomingMessage()
        {
            m_variablenames = new String[Enum.GetNames(typeof(ObmenixIncomingMessageVariable)).Length];

            for (int i = 0; i < m_variablenames.Length; i++)
            {
                m_variablenames[i] = Enum.GetNames(typeof(ObmenixIncomingMessageVariable))[i].ToUpper();
            }
        }

        /// <summary>
        /// Matches the name case-insensitively and casts the array index straight to the enum, so
        /// this relies on the enum values running 0, 1, 2 and so on in order. Null, empty and
        /// unknown names all throw.
        /// </summary>
        public static ObmenixIncomingMessageVariable GetVariableFromName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new Exception("ObmenixIncomingMessage variable name not supplied.");
            }

            int namefound = Array.IndexOf(m_variablenames, name.ToUpper());

            if (namefound == -1)
            {
                throw new Exception("ObmenixIncomingMessage variable name not supplied.");
            }
            else
            {
                return (ObmenixIncomingMessageVariable)namefound;
            }
        }

        /// <summary>
        /// Gives each variable's natural form: scaled fields are Float, raw 16-bit fields Short or
        /// UnsignedShort, each trouble-code byte Byte, and IgnitionCheckMode and the ECU serial
        /// number String. A value with no case throws.
        /// </summary>
        public static ObmenixIncomingMessageVariableDataType GetVariableDataType(ObmenixIncomingMessageVariable v)
        {
            switch (v)
            {
                case ObmenixIncomingMessageVariable.FuelLevelRight:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.FuelLevelLeft:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.FuelConsumption:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.CylinderTemperature:
                    return ObmenixIncomingMessageVariableDataType.Short;
                case ObmenixIncomingMessageVariable.AirTemperature:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.RawRotorOutTemperature:
                    return ObmenixIncomingMessageVariableDataType.Short;
                case ObmenixIncomingMessageVariable.EngineSpeed:
                    return ObmenixIncomingMessageVariableDataType.UnsignedShort;
                case ObmenixIncomingMessageVariable.IgnitionCheckMode:
                    return ObmenixIncomingMessageVariableDataType.String;
                case ObmenixIncomingMessageVariable.BaroPressure:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.TroubleCodes0:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes1:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes2:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes3:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes4:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes5:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes6:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes7:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes8:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.TroubleCodes9:
                    return ObmenixIncomingMessageVariableDataType.Byte;
                case ObmenixIncomingMessageVariable.ECUSerialNumber:
                    return ObmenixIncomingMessageVariableDataType.String;
                case ObmenixIncomingMessageVariable.ECUSoftwareVersion:
                    return ObmenixIncomingMessageVariableDataType.UnsignedShort;
                case ObmenixIncomingMessageVariable.EngineSerialNumber:
                    return ObmenixIncomingMessageVariableDataType.UnsignedShort;
                case ObmenixIncomingMessageVariable.EngineHours:
                    return ObmenixIncomingMessageVariableDataType.UnsignedShort;
                case ObmenixIncomingMessageVariable.BatteryVoltage:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.SystemFuelPressure:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.FuelPumpSpeed:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.FuelPressureControlVariable:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.ThrottleSite:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.OilLevel:
                    return ObmenixIncomingMessageVariableDataType.Float;
                case ObmenixIncomingMessageVariable.FTReport:
                    return ObmenixIncomingMessageVariableDataType.Short;
                default:
                    throw new Exception("ObmenixIncomingMessageVariable type unrecognised.");
            }
        }

        /// <summary>
        /// Fills all three outputs for one variable, starting from 0, 0 and null. Float fields set
        /// f, then set i by truncating toward zero and s from f, so an AirTemperature of −2.5 gives
        /// i = −2 and s = -2.5. Integer fields set i first, then derive f and s from it.
        /// </summary>
        public void GetVariableValue(ObmenixIncomingMessageVariable v, out double f, out long i, out string s)
        {
            f = 0;
            i = 0;
            s = null;

            switch (v)
            {
                case ObmenixIncomingMessageVariable.FuelLevelRight:
                    f = FuelLevelRight;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.FuelLevelLeft:
                    f = FuelLevelLeft;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.FuelConsumption:
                    f = FuelConsumption;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.CylinderTemperature:
                    i = CylinderTemperature;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.AirTemperature:
                    f = AirTemperature;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.RawRotorOutTemperature:
                    i = RawRotorOutTemperature;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.EngineSpeed:
                    i = EngineSpeed;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.IgnitionCheckMode:
                    // Only s is set here; f and i stay 0.
                    s = IgnitionCheckMode.ToString();
                    return;
                case ObmenixIncomingMessageVariable.BaroPressure:
                    f = BaroPressure;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes0:
                    i = TroubleCodes[0];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes1:
                    i = TroubleCodes[1];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes2:
                    i = TroubleCodes[2];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes3:
                    i = TroubleCodes[3];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes4:
                    i = TroubleCodes[4];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes5:
                    i = TroubleCodes[5];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes6:
                    i = TroubleCodes[6];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes7:
                    i = TroubleCodes[7];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes8:
                    i = TroubleCodes[8];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.TroubleCodes9:
                    i = TroubleCodes[9];
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.ECUSerialNumber:
                    s = ECUSerialNumber;
                    try
                    {
                        f = Convert.ToDouble(ECUSerialNumber);
                        i = (long)f;
                    }
                    catch
                    {
                    }

                    return;
                case ObmenixIncomingMessageVariable.ECUSoftwareVersion:
                    i = ECUSoftwareVersion;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.EngineSerialNumber:
                    i = EngineSerialNumber;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.EngineHours:
                    i = EngineHours;
                    f = (double)i;
                    s = i.ToString();
                    return;
                case ObmenixIncomingMessageVariable.BatteryVoltage:
                    f = BatteryVoltage;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.SystemFuelPressure:
                    f = SystemFuelPressure;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.FuelPumpSpeed:
                    f = FuelPumpSpeed;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.FuelPressureControlVariable:
                    f = FuelPressureControlVariable;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.ThrottleSite:
                    f = ThrottleSite;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.OilLevel:
                    f = OilLevel;
                    i = (long)f;
                    s = f.ToString();
                    return;
                case ObmenixIncomingMessageVariable.FTReport:
                    i = FTReport;
                    f = (double)i;
                    s = i.ToString();
                    return;
                default:
                    throw new Exception("ObmenixIncomingMessageVariable type unrecognised.");
            }
        }

        /// <summary>
        /// Returns false, with outputs 0, 0 and null, when the name is null, empty or unknown,
        /// instead of letting GetVariableFromName throw.
        /// </summary>
        public bool GetVariableValue(string name, out double f, out long i, out string s)
        {
            ObmenixIncomingMessageVariable v;

            f = 0;
            i = 0;
            s = null;

            try
            {
                v = GetVariableFromName(name);
            }
            catch
            {
                return false;
            }

            GetVariableValue(v, out f, out i, out s);

            return true;
        }

        #endregion
    }
}
