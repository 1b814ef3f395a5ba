/*
 * Sends newline-terminated text commands to a power supply. The setters format values with three
 * decimals in invariant culture (1.5 A gives "I 1.500\n") and read no reply. The getters go
 * through measurevalue, which returns null if the port is closed or no terminated reply arrives.
 */
using System;
using System.IO.Ports;
using System.Globalization;

namespace EldaRix.IO.Serial.TestEquipment
{
    public class ThurlbyThandarPowerSupplyUnit : SerialIEE488TestEquipmentDevice
    {
        public ThurlbyThandarPowerSupplyUnit() {}

        public void SwitchOn()
        {
            sendcommand("OP 1\n");
        }

        public void SwitchOff()
        {
            sendcommand("OP 0\n");
        }

        public void SetCurrentLimit(Double amps)
        {
            String cmd = String.Format(CultureInfo.InvariantCulture, "I {0:F3}\n", amps);
            sendcommand(cmd);
        }

        public void SetVoltage(Double volts)
        {
            String cmd = String.Format(CultureInfo.InvariantCulture, "V {0:F3}\n", volts);
            sendcommand(cmd);
        }
        public Nullable<Double> GetVoltage()
        {
            return measurevalue("V?\n");
        }

        public Nullable<Double> GetCurrentLimit()
        {
            return measurevalue("I?\n");
        }

        public Nullable<Double> GetOutputVoltage()
        {
            return measurevalue("VO?\n");
        }

        public Nullable<Double> GetOutputCurrent()
        {
            return measurevalue("IO?\n");
        }

        protected Nullable<Double> measurevalue(String command)
        {
            if (!IsOpen)
                return null;

            Int32 idx;
            switch (command)
            {
                // Index 2 for the setpoint queries and 1 for the output readbacks tells
                // getreturnvalue which value to take from the reply; any other command throws
                // before anything is sent.
                case "V?\n": idx = 2; break;
                case "I?\n": idx = 2; break;
                case "VO?\n": idx = 1; break;
                case "IO?\n": idx = 1; break;
                default: throw new Exception("TTIPSU measurevalue unrecoginized input command.");
            }

            sendcommand(command);

            Byte[] data = new Byte[45];
            Int32 n;
            // Reads up to 45 bytes, stopping at a line feed (10).
            if (!ReadWithTimeoutUntilChar(45, data, 10, out n, 1000, 50))
                return null;

            return getreturnvalue(data, n, idx);
        }
    }
}
