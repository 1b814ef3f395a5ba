/*
 * Base for test instruments driven over a serial port with IEEE 488 style text. Commands go out as
 * newline-terminated strings through WriteString, and replies are read up to a '\n' with
 * ReadWithTimeoutUntilChar. Replies pass through getreturnstring, which drops the trailing CR and
 * LF, and getreturnvalue also strips V and A before parsing a number. The port must be opened
 * through the inherited Open before any command has an effect.
 */
using System;

namespace EldaRix.IO.Serial.TestEquipment
{
    public abstract class SerialIEE488TestEquipmentDevice : SerialDevice
    {
        public SerialIEE488TestEquipmentDevice() : base(null) { }

        // -------------------------------------------------------------------
        // Protected Send/Receive Methods
        protected void sendcommand(string command)
        {
            // Commands are dropped silently when the port is closed or the text is empty.
            if (!IsOpen)
                return;
            if (string.IsNullOrEmpty(command))
                return;

            // terminate with a '\n'
            if (command[command.Length - 1] != '\n')
                command += '\n';

            // A '\n' is added only when it is missing, so "*IDN?\n" is sent unchanged.
            WriteString(command);
        }
        protected string getreturnstring(byte[] data, int nread, int offset)
        {
            // Check data
            if (data == null)
                return null;
            // Fewer than two bytes, e.g. a bare "\n", gives null rather than an empty string.
            if (nread < 2)
                return null;
            if (data.Length < nread)
                return null;

            // Convert to string
            string line = StringUtility.StringFromAscii(data, offset, nread);
            if (line == null)
                return null;

            // Remove the CR & LF from the end of the string
            line = line.TrimEnd(new char[] { '\r', '\n' });

            return line;
        }
        protected double? getreturnvalue(byte[] data, int nread, int offset)
        {
            string line = getreturnstring(data, nread, offset);
            if (line == null)
                return null;

            // Trim removes V and A from both ends, so "+1.500E+00V" becomes 1.5; the invariant
            // culture fixes '.' as the decimal point, and text that does not parse gives null.
            try
            {
                // Strip any volt or amp suffixes
                line = line.Trim(new char[] { 'V', 'A' });

                // Convert to floating point
                double val = Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                return val;
            }
            catch
            {
                return null;
            }
        }
        protected virtual string readreturnstring(int maxchars, int firsttimeout, int nexttimeout)
        {
            // Reads data uintil terminating Linefeed is received, or timout occurs
            int nread;
            byte[] data = new byte[maxchars];
            
            ReadWithTimeoutUntilChar(maxchars, data, (byte)'\n', out nread, firsttimeout, nexttimeout);

            // nread 0 means no first character arrived; a reply that fills maxchars without '\n'
            // is still converted.
            if (nread == 0)
                return null;

            return getreturnstring(data, nread, 0);
        }

        // -------------------------------------------------------------------
        // General IEE488 commands two all devices
        public virtual string GetIdentifier()
        {
            if (!IsOpen)
                return null;

            sendcommand("*IDN?\n");

            int nread;
            byte[] data = new byte[44];
            // Replies are cut at 44 bytes, with firsttimeout 500 for the first character and
            // nexttimeout 50 for each one after it.
            ReadWithTimeoutUntilChar(44, data, (byte)'\n', out nread, 500, 50);

            return getreturnstring(data, nread, 0);
        }
        public virtual void ResetDevice()
        {
            // sendcommand ignores a closed port, but the 500 ms sleep below still runs.
            sendcommand("*RST\n");

            // allow it to spit the printed stuff out
            System.Threading.Thread.Sleep(500);
        }

    }
}
