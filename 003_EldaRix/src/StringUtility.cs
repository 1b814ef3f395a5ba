using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace EldaRix
{
    /// <summary>
    /// This class holds a bunch of general utility string helper functions
    /// </summary>
    public class StringUtility
    {
        /// <summary>
        /// Word list used by CapitaliseECUWords, where each entry's spelling is what gets written
        /// into the output. When two entries match at the same position, the longer one wins. If
        /// they are also the same length, the earlier entry wins, so "Map" is written rather than
        /// "MAP".
        /// </summary>
        public static string[] ECUWordDictionary = new string[] {"Above","Accel","Adapt","Adaptive","AFR","After","Air","Angle","Array","Async",
                    "Asynchronous","Average","Avg","All","Bank","Baro","Barometric","Based","Battery","Before","Below","Blat","Break","Boost",
                    "Buffer","Byte","Both","Bleed","Calibration","Calculated","Calculate","Cam","CAN","Channel","Check","Clamp","Close",
                    "Coarse","Code","Coeff","Coefficient","Cold","Combined","Comp","Compensation","Condition","Control","Cool","Coolant","Count",
                    "Counter","Crank","Cranking","Current","Cut","Cycle","Data","Decay","Decel","Default","Disable","Disabled","Diesel","Direct",
                    "Download","DTC","Duty","Dwell","ECU","EMS","Enable","Enabled","Eng","Engine","Entry","Erase","Exit","External","Factor","Fast",
                    "Fault","Flag","Flash","Fire","First","Fine","Freeze","Front","Fuel","File","Fudge","Gain","Gas","Gasoline","Gear","Go","Hard",
                    "Hot","Heater","High","Histogram","Id","Identifier","Idle","Ign","Ignition","Index","Inhibit","Injector","Inj","Input","Internal",
                    "Interval","Invalid","Integral","Knk","Knock","Lambda","Last","Launch","Lean","Learn","Learnt","Level","Life","Limit","Linear",
                    "Load","Log","Logged","Logger","Low","Lower","LPG","Main","Map","MAP","Manifold","Man","Max","Maximum","Master","Measurement",
                    "Mileage","Milli","Min","Minimum","Mode","Number","Negative","None","Oil","Open","Only","Out","Output","Oxygen","Off","On","Order",
                    "Over","Page","Parameter","Peak","Pedal","Period","Permit","Pin","Pre","Pressure","Primary","Pos","Positive","Position","Pulse","Pump",
                    "RAM","Rate","Ratio","Raw","Rear","Rebuild","Recent","Ref","Reference","Rev","Revolution","Rich","Ride","Road","RPM","Run","Receive",
                    "Rotor","Sample","Secs","Seconds","Secondary","Sector","Seen","Serial","Set","Shot","Since","Site","Skip","Slave","Slip","Soft","Spark","Sparks",
                    "Speed","Stored","Store","Sensor","Slow","Snap","Source","State","Status","Start","Stepper","Stop","Stopped","Strategy","String","Sum","System",
                    "Sync","Synchronous","Tach","Tacho","Tank","Target","Teeth","Term","Temp","Temperature","Test","This","Threshold","Throttle","Time","Timing",
                    "Tooth","TPS","Traction","Trans","Transient","Trig","Trigger","Trim","Trip","Turbo","Type","Transmit","Tune","Under","Unit","Upper","Upload",
                    "Usage","USB","Valid","Version","Vehicle","Vs","Volt","Volts","Voltage","Valve","Wasted","Warm","Water","Wheel","Window","Word"};

        /// <summary>
        /// Simple test to see if a string exists.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool HasContent(string str)
        {
            // Null and whitespace-only strings both count as having no content.
            if (str == null)
            {
                return false;
            }
            else if (str.Trim() == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert a string to a unsigned integer, or return 0 if there is a problem converting.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static UInt32 ToUInt32OrZero(string str)
        {
            try
            {
                // Any failure gives 0: bad format, overflow, or a negative number. Callers cannot
                // tell a real "0" from bad input.
                return Convert.ToUInt32(str);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Convert a string to a signed integer or return 0 if there is a problem converting.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Int32 ToInt32OrZero(string str)
        {
            try
            {
                // Overflow and bad format both return 0, the same as a genuine "0".
                return Convert.ToInt32(str);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Convert a string to a signed integer or return null if there is a problem converting.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Int32? ToInt32OrNull(string str)
        {
            try
            {
                // Convert.ToInt32 returns 0 for a null string, so null input gives 0 here, not
                // null.
                return Convert.ToInt32(str);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Convert a string to a double or return null if there is a problem converting.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static double? ToDoubleOrNull(string str)
        {
            try
            {
                return Convert.ToDouble(str);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Convert a string to a double or return 0 if there is a problem converting.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static double ToDoubleOrZero(string str)
        {
            try
            {
                return Convert.ToDouble(str);
            }
            catch
            {
            }

            return 0.0;
        }

        /// <summary>
        /// Convert a string to an unsigned integer, or return null if there is a problem converting.
        /// Strings can begin with 0x if they represent hexadecimal numbers. This is the same format
        /// that C++ uses.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static UInt32? ToUInt32HexOrNull(string str)
        {
            try
            {
                // The lower-case "0x" prefix is stripped only when digits follow it. "0x1F" and
                // "1F" both give 31. A null string throws inside the try and returns null.
                if ((str.StartsWith("0x")) && (str.Length > 2))
                {
                    str = str.Substring(2);
                }

                return Convert.ToUInt32(str, 16);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Break a full pathname down into its component parts.
        /// </summary>
        /// <param name="fullpathname"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        public static void SplitPathFilename(string fullpath, out string path, out string filename)
        {
            path = "";
            filename = "";

            // Backslash or slash separates folders. "C:\dir\a.hex" gives path "C:\dir" and
            // filename "a.hex". "\a" gives an empty path, and "dir\" gives an empty filename.
            int idx = fullpath.LastIndexOfAny(new char[] { '\\', '/' });
            if (idx < 0)
            {
                filename = fullpath;
                return;
            }

            if (idx > 0)
            {
                path = fullpath.Substring(0, idx);
            }

            if (idx < fullpath.Length - 1)
            {
                filename = fullpath.Substring(idx + 1, fullpath.Length - (1 + idx));
            }
        }

        /// <summary>
        /// Break a full pathname down into its component parts.
        /// </summary>
        /// <param name="fullpathname"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <param name="extension"></param>
        public static void SplitPathFilename(string fullpath, out string path, out string filename, out string extension)
        {
            extension = "";

            SplitPathFilename(fullpath, out path, out filename);

            // The last dot is the one that counts. "a.b.hex" gives filename "a.b" and extension
            // "hex". ".hex" gives an empty filename. "a." gives filename "a" with an empty
            // extension.
            int idx = filename.LastIndexOf('.');
            if (idx < 0)
            {
                return;
            }

            if (idx < filename.Length - 1)
            {
                extension = filename.Substring(idx + 1, filename.Length - (1 + idx));
            }

            if (idx > 0)
            {
                filename = filename.Substring(0, idx);
            }
            else
            {
                filename = "";
            }
        }

        /// <summary>
        /// For a path/filename that we just got from a file open dialog, decode it to
        /// find the ECU Model, Version and Revision. For example, given the pathname
        /// IF500110/IP1MO_ALPHA.HEX, the ECU Model is IF5001, the version is IP1M_ALPHA
        /// and the revision is 0.
        /// </summary>
        /// <param name="fullpath"></param>
        /// <param name="ecumodel"></param>
        /// <param name="ecuversion"></param>
        /// <param name="ecurevision"></param>
        public static void DecodeConfigPathname(string fullpath, ref string ecumodel, ref string ecusoftware, ref string revision)
        {
            // The extension is ignored; only the filename characters are decoded.
            string path = "";
            string filename = "";
            string extension = "";

            ecumodel = "";
            ecusoftware = "";
            revision = "";

            // Break the pathname down into its component parts.
            SplitPathFilename(fullpath, out path, out filename, out extension);

            // Sanity Check
            if (filename.Length < 4)
            {
                return;
            }

            // The first four characters of the filename are the ECU Model, e.g. IF70 means MWS-V5 1.2x, IFVB means MWS-V5 1.4x/1.6x.
            ecumodel = filename.Substring(0, 4).ToUpper();

            // Sanity Check
            if (filename.Length < 7)
            {
                return;
            }

            // The fifth to seventh characters of the filename are the Software version, padded on the right with a 'x' for single digit version numbers.
            ecusoftware = filename.Substring(4, 3).ToUpper();
            ecusoftware = ecusoftware + "x";

            // Sanity Check
            if (filename.Length < 8)
            {
                return;
            }

            // The eigth character is the ECU Hardware Revision CHBV, e.g. M
            revision = filename.Substring(7, 1).ToUpper();
        }

        /// <summary>
        /// Convert a string that may contain invalid characters (probably from a form entry
        /// or something) into a string that only contains legal characters for our platform.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string MakeFilenameLegal(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return filename;
            }

            char[] invalidchars = Path.GetInvalidFileNameChars();
            string result = filename;
            foreach (char ch in invalidchars)
            {
                result = result.Replace(ch, '_');
            }

            return result;
        }

        /// <summary>
        /// Given a filename and a target folder name, return a modified full path and name that represents the input filename in a path relative to the target folder.
        /// </summary>
        /// <param name="sourcefilepath"></param>
        /// <param name="targetfolderpath"></param>
        /// <returns></returns>
        public static string GetPathRelativeTo(string sourcefilepath, string targetfolderpath)
        {
            if (String.IsNullOrEmpty(sourcefilepath) || String.IsNullOrEmpty(targetfolderpath))
            {
                return null;
            }

            // Uri needs absolute paths here and throws on relative ones.
            Uri pathuri = new Uri(sourcefilepath);
            // Folders must end in a slash
            if (!targetfolderpath.EndsWith("\\"))
            {
                targetfolderpath += "\\";
            }

            Uri targetfolderpathuri = new Uri(targetfolderpath);

            // MakeRelativeUri escapes characters such as spaces, so the result is unescaped and
            // its forward slashes turned back into the platform separator.
            return Uri.UnescapeDataString(targetfolderpathuri.MakeRelativeUri(pathuri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Decode the input string into the ecu model and software version.
        /// The ecu model is taken from the second to fifth characters and the
        /// software version from the sixth to ninth characters.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ecumodel"></param>
        /// <param name="ecuversion"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        public static void DecodeECUIdentifier(string id, ref string ecumodel, ref string ecusoftware, ref string revision)
        {
            // The revision is never written, so it keeps whatever value the caller passed in.
            ecumodel = "";
            ecusoftware = "";

            // Sanity Check
            if (id.Length < 5)
            {
                return;
            }

            // The first character of the id is skipped. "XIF70123A" gives model "IF70" and
            // software "123A".
            ecumodel = id.Substring(1, 4).ToUpper();

            // Sanity Check
            if (id.Length < 9)
            {
                return;
            }

            ecusoftware = id.Substring(5, 4).ToUpper();
        }

        /// <summary>
        /// Ecu Templates employ a file naming convention in the MWS-5 era to determine a fair bit
        /// of meta-data about a particular template file. In particular, they contained the ECU model
        /// number, software major version, minor version and hardware revision. 
        /// The internal template document object, makes available these component items of information 
        /// due to the restrictions of the filename system chosen back then.
        /// Using this function it is not too dificult to glean the meta-data out of a pathname.
        /// </summary>
        /// <param name="pathname">
        /// In MWS", templates are installed to the c:\motronic folder and have file names which are somewhat
        /// indicative of the model and controller that they are design for. For example with the file
        /// name IF60115.S19, a legacy MWS app can immediately tell that the file is designed for an IF601, 
        /// hardware revision 1 and software version 15.
        /// In MWS V3.x the template file name convention has changed for the first 3 characters from "IF6" to "IM1".
        /// </param>
        /// <param name="model">"IF6" or "IM1"</param>
        /// <param name="hardwarerevision"></param>
        /// <param name="majorfirmware">"0".."9", "A".."J"</param>
        /// <param name="minorfirmware"></param>
        public static void DecodeLegacyTemplateIdentifier(string pathname, out string model, out string hardwarerevision, out string majorfirmware, out Int32 minorfirmware)
        {
            model = null;
            hardwarerevision = null;
            majorfirmware = null;
            minorfirmware = 0;
            // Positions are fixed on the name without extension. "IF60115.S19" gives model "IF6",
            // hardwarerevision "0", majorfirmware "1" and minorfirmware 150.
            string filename = Path.GetFileNameWithoutExtension(pathname);
            if (filename.Length >= 3)
            {
                model = filename.Substring(0, 3);
            }
            if (filename.Length >= 4)
            {
                hardwarerevision = filename.Substring(3, 1);
            }
            if (filename.Length >= 5)
            {
                majorfirmware = filename.Substring(4, 1);
            }
            // Names of 5 or 6 characters leave minorfirmware at 0.
            if (filename.Length >= 7)
            {
                // This makes the assumption that the second part of the minorfirmware identifier is always present.
                try
                {
                    minorfirmware = Convert.ToInt32(filename.Substring(5, 2));
                }
                catch
                {
                }
                // A failed parse leaves 0, which stays 0 after scaling. A parsed "15" becomes 150.
                minorfirmware = minorfirmware * 10;
            }
        }

        /// <summary>
        /// For a given string, that we (hopefully) took from an ECU definition file, decode it and
        /// return the software version tag that it is encoding. Firmware versions are represented
        /// as a series of four characters. For example EP420 represents Firmware Project E, Dev
        /// Line P, version 42.0; this is decode as 0xE.P.42.0. This is then represented as an integer
        /// that we can compare LT or GT. If the passed version tag is invalid, return -1.
        /// </summary>
        /// <param name="firmwareid"></param>
        /// <returns></returns>
        public static Int32 DecodeFirwareVersion(string firmwareid)
        {
            if (firmwareid == null)
            {
                return -1;
            }

            // Sanity check
            if (firmwareid.Length != 4)
            {
                return -1;
            }

            // We'll multiple each input character by a factor that represents
            // its position in the string.
            Int32 version = -1;

            // The last three characters are the decimel numeric part. Just read
            // that as a 3-digit number.
            if (!Int32.TryParse(firmwareid.Substring(1), out version))
            {
                return -1;
            }

            // The first character is a digit or alphabetic
            // after decoding 0-9, a=10, b=11, etc.

            if ((firmwareid[0] >= '0') && (firmwareid[0] <= '9'))
            {
                version += ((firmwareid[0] - '0') * 1000);
            }
            else if ((firmwareid[0] >= 'a') && (firmwareid[0] <= 'z'))
            {
                version += ((firmwareid[0] - 'a' + 10) * 1000);
            }
            else if ((firmwareid[0] >= 'A') && (firmwareid[0] <= 'Z'))
            {
                version += ((firmwareid[0] - 'A' + 10) * 1000);
            }
            else
            {
                // An unrecognised first character overrides the numeric part with -1.
                version = -1;
            }

            return version;
        }

        /// <summary>
        /// Given an input string, make the first word capitalised if it is in lowercase.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CapitaliseFirstWord(string input)
        {
            string result;

            bool on = false;
            bool done = false;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];

                if ((ch >= 'A') && (ch <= 'Z') || (ch >= 'a') && (ch <= 'z'))
                {

                    // Once done is set, no later letter is changed. "  abc def" becomes "  Abc
                    // def".
                    if ((!on) && (!done))
                    {
                        on = true;
                        if ((ch >= 'a') && (ch <= 'z'))
                        {
                            ch = (char)('A' + (ch - 'a'));
                        }
                        done = true;
                    }
                }
                else
                {
                    on = false;
                }
                sb.Append(ch);
            }

            result = sb.ToString();

            return result;
        }

        /// <summary>
        /// Given an input string, make the first character of every word capitalised if the first character
        /// is lowercase.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CapitaliseAllWords(string input)
        {
            string result;

            bool on = false;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];

                // Only ASCII letters count as word characters, so digits and punctuation start a
                // new word. "fuel2trim" becomes "Fuel2Trim", and upper-case letters later in a
                // word are left alone.
                if ((ch >= 'A') && (ch <= 'Z') || (ch >= 'a') && (ch <= 'z'))
                {

                    if (!on)
                    {
                        on = true;
                        if ((ch >= 'a') && (ch <= 'z'))
                        {
                            ch = (char)('A' + (ch - 'a'));
                        }
                    }
                }
                else
                {
                    on = false;
                }
                sb.Append(ch);
            }

            result = sb.ToString();

            return result;
        }

        /// <summary>
        /// For a given set of byte data, create an output string that shows the
        /// bytes in hexadecimal format, each separated by a space, with the specified
        /// number of bytes per line.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="bytesperline"></param>
        /// <param name="ascii">Set this to true to print each line of bytes followed by a tab and then the ascii
        /// output of the line.</param>
        /// <returns></returns>
        public static string DumpByteData(byte[] data, int bytesperline, bool ascii)
        {
            String result = "";
            String line = "";
            String ascii_line = "";

            // Null data or a line width below 1 gives an empty string; an empty array also gives
            // "".
            if ((data == null) || (bytesperline < 1))
            {
                return result;
            }

            for (int i = 0; i < data.Length; i++)
            {
                line += String.Format("{0:X02} ", data[i]);

                // Bytes of 0x20 and above are cast straight to a char, so non-ASCII bytes appear
                // as their Latin-1 code points. Only control bytes become '.'.
                if (data[i] >= 0x20)
                {
                    ascii_line += (char)data[i];
                }
                else
                {
                    ascii_line += '.';
                }

                // The last condition flushes a final short line. With 3 per line, bytes 41 42 0A
                // 43 give "41 42 0A \tAB.\r\n43 \tC\r\n", and each hex pair keeps its trailing
                // space.
                if ((((i + 1) % bytesperline) == 0) || (i == data.Length - 1))
                {
                    result += line;

                    if (ascii)
                    {
                        result += '\t';
                        result += ascii_line;
                    }

                    result += "\r\n";

                    line = "";
                    ascii_line = "";
                }
            }

            return result;
        }

        /// <summary>
        /// Convert a hexadecimal numeric ASCII character into its hexadecimal byte equivalent.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte DecodeHexChar(byte input)
        {
            if ((input >= '0') && (input <= '9'))
            {
                return (byte)(input - '0');
            }

            if ((input >= 'a') && (input <= 'f'))
            {
                return (byte)(10 + (input - 'a'));
            }

            if ((input >= 'A') && (input <= 'F'))
            {
                return (byte)(10 + (input - 'A'));
            }

            // A non-hex character decodes as 0, the same as '0'.
            return (byte)0;
        }

        /// <summary>
        /// For a given chunk of byte data, extract a length-byte ASCII NULL TERMINATED string
        /// starting at the specific offset into the buffer.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string StringFromAscii(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                return null;
            }

            // The whole window must lie inside the buffer, or the result is null. Within it,
            // reading stops at the first zero byte.
            if (offset + length > data.Length)
            {
                return null;
            }

            string result = "";
            for (int i = 0; i < length; i++)
            {
                if (data[i + offset] == '\0')
                {
                    break;
                }
                // Each byte maps directly to the char with the same code.
                result += (char)data[i + offset];
            }

            return result;

        }

        /// <summary>
        /// For a given chunk of byte data, extract a length-byte UNICODE NULL TERMINATED string
        /// starting at the specific offset into the buffer.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string StringFromUnicode(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                return null;
            }

            if (offset + length > data.Length)
            {
                return null;
            }

            // Characters are two bytes each, so an odd length is rejected with null.
            if ((length % 2) != 0)
            {
                return null;
            }

            string result = "";

            for (int i = 0; i < length; i += 2)
            {
                // Little-endian UTF-16: bytes 41 00 42 00 give "AB". Surrogate halves are copied
                // as separate chars.
                UInt16 ch = (UInt16)((data[i + offset]) | (data[i + offset + 1] << 8));

                if (ch == '\0')
                {
                    break;
                }
                result += (char)ch;
            }

            return result;
        }

        /// <summary>
        /// For a given string, convert it into a unicode format.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(string str)
        {
            // Empty input gives null, not an empty array.
            if (str == null || str == "")
            {
                return null;
            }

            byte[] result = new byte[str.Length * 2];

            for (int i = 0; i < str.Length; i++)
            {
                // This is the inverse of StringFromUnicode: the low byte comes first, two bytes
                // per char.
                result[(i * 2)] = (byte)(str[i] & 0xFF);
                result[(i * 2) + 1] = (byte)(str[i] >> 8);
            }

            return result;
        }

        /// <summary>
        /// For a given string, convert it into an array of 8-bit ASCII characters.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] String8BitToByteArray(string str)
        {
            if (str == null || str == "")
            {
                return null;
            }

            byte[] result = new byte[str.Length];

            for (int i = 0; i < str.Length; i++)
            {
                // The high byte is dropped, so U+0141 becomes 0x41.
                result[i] = (byte)(str[i] & 0xFF);
            }

            return result;
        }

        /// <summary>
        /// Convert a number of bytes integer into a string representation
        /// that uses bytes, kilobytes and megabytes.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string DataAmountToString(Int64 bytes)
        {
            // Plain bytes are shown up to 65535, not 1023. 70000 gives "68.36 KB", and 2,000,000
            // gives "1.91 MB".
            if (bytes < (1 << 16))
            {
                return String.Format("{0} bytes", bytes);
            }

            if (bytes < (1 << 20))
            {
                float Kbytes = bytes / 1024.0f;
                // F2 formatting uses the current culture's decimal separator.
                return String.Format("{0:F2} KB", Kbytes);
            }

            if (bytes < (1 << 30))
            {
                float Mbytes = bytes / (1024.0f * 1024.0f);
                return String.Format("{0:F2} MB", Mbytes);
            }

            float Gbytes = bytes / (1024.0f * 1024.0f * 1024.0f);
            return String.Format("{0:F2} GB", Gbytes);
        }

        /// <summary>
        /// This method checks order and tests for valid characters but it can't do too much more
        /// It Returns FALSE if the filter fails.
        /// </summary>
        /// <param name="emailaddress"></param>
        /// <returns></returns>
        public static bool IsValidEmailAddress(string emailaddress)
        {
            if (emailaddress == null || emailaddress == "")
            {
                return false;
            }

            // The address needs exactly one '@'. The domain needs at least two dot-separated
            // parts, so "a@localhost" is rejected.
            string[] chrs = emailaddress.Split('@');
            if (chrs == null)
            {
                return false;
            }
            if (chrs.Length != 2)
            {
                return false;
            }
            string[] pre = chrs[0].Split('.');
            string[] post = chrs[1].Split('.');

            if (pre == null || post == null)
            {
                return false;
            }
            if (pre.Length < 1 || post.Length < 2)
            {
                return false;
            }


            for (int i = 0; i < pre.Length; i++)
            {
                if (pre[i] == null || pre[i] == "")
                {
                    return false;
                }
                for (int j = 0; j < pre[i].Length; j++)
                {
                    // Allowed characters are ASCII digits, letters, '_', '+' and '-'. Everything
                    // else, including non-ASCII, fails.
                    if ((pre[i][j] < '0') && (pre[i][j] != '+') && (pre[i][j] != '-'))
                    {
                        return false;
                    }
                    if ((pre[i][j] > '9') && (pre[i][j] < 'A'))
                    {
                        return false;
                    }
                    if ((pre[i][j] > 'Z') && (pre[i][j] < 'a') && (pre[i][j] != '_'))
                    {
                        return false;
                    }
                    if ((pre[i][j] > 'z'))
                    {
                        return false;
                    }
                }
            }
            for (int i = 0; i < post.Length; i++)
            {
                if (post[i] == null || post[i] == "")
                {
                    return false;
                }
                for (int j = 0; j < post[i].Length; j++)
                {
                    if ((post[i][j] < '0') && (post[i][j] != '+') && (post[i][j] != '-'))
                    {
                        return false;
                    }
                    if ((post[i][j] > '9') && (post[i][j] < 'A'))
                    {
                        return false;
                    }
                    if ((post[i][j] > 'Z') && (post[i][j] < 'a') && (post[i][j] != '_'))
                    {
                        return false;
                    }
                    if ((post[i][j] > 'z'))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A list of email addresses, seperated by semi colons. Returns FALSE if the list is empty
        /// or if any address in the list is invalid, e.g. "blah.com".
        /// </summary>
        /// <param name="emailaddress"></param>
        /// <returns></returns>
        public static bool IsValidEmailList(string emailaddresslist)
        {
            if (emailaddresslist == null || emailaddresslist == "")
            {
                return false;
            }

            string[] all = emailaddresslist.Split(';');
            if (all == null)
            {
                return false;
            }
            if (all.Length == 0)
            {
                return false;
            }

            {
                string next;

                for (int i = 0; i < all.Length; i++)
                {
                    // Spaces around each entry are ignored. An empty entry, such as one after a
                    // trailing ';', makes the whole list invalid.
                    next = all[i].Trim();

                    if (!IsValidEmailAddress(next))
                    {
                        return false;
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// From a list of email addresses, seperated by semi colons, split out all of the valid email
        /// addresses and return them as a list. Invalid email addresses are ignored F so are emails that
        /// are not in the correct format, e.g "blah.com" would be ignored.
        /// </summary>
        /// <param name="emailaddresslist"></param>
        /// <returns></returns>
        public static string[] SplitEmailList(string emailaddresslist)
        {
            if (emailaddresslist == null || emailaddresslist == "")
            {
                return null;
            }

            LinkedList<string> list = new LinkedList<string>();

            string[] all = emailaddresslist.Split(';');
            if (all == null)
            {
                return null;
            }
            if (all.Length == 0)
            {
                return null;
            }

            {
                string next;

                for (int i = 0; i < all.Length; i++)
                {
                    next = all[i].Trim();

                    // Invalid entries are dropped and the order of valid ones is kept. When none
                    // is valid the result is null, not an empty array.
                    if (IsValidEmailAddress(next))
                    {
                        list.AddLast(next);
                    }
                }
            }

            if (list.Count == 0)
            {
                return null;
            }

            string[] allvalid = new string[list.Count];

            // Copy our linked list into the output array
            LinkedListNode<string> node = list.First;
            {
                for (int i = 0; node != null; node = node.Next)
                {
                    allvalid[i++] = node.Value;
                }
            }
            return allvalid;
        }

        /// <summary>
        /// Check to see if a given pathname exists within a particular base path as a means
        /// of determining if it is safe to write to that file.
        /// </summary>
        /// <param name="basepath"></param>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public static bool IsFileInPath(string basepath, string pathname)
        {
            // This is a case-insensitive prefix comparison on the fully resolved paths.
            basepath = Path.GetFullPath(basepath).TrimEnd(Path.DirectorySeparatorChar).ToUpper();
            pathname = Path.GetFullPath(pathname).ToUpper();

            if (pathname == basepath)
            {
                return true;
            }

            basepath += Path.DirectorySeparatorChar;

            if (pathname.Length < basepath.Length)
            {
                return false;
            }

            if (pathname.Substring(0, basepath.Length) != basepath)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Take an input string containing one or more ECU words, and ensure
        /// that they are all capitalised.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CapitaliseECUWords(string input, bool removepunctuation)
        {
            if (input == null || input == "")
            {
                return input;
            }

            string result = null;

            if (removepunctuation)
            {
                // With punctuation removed, "fuel_trim" becomes "FuelTrim". Without it the result
                // is "Fuel_Trim", because text between matches is copied unchanged.
                input = RemovePunctuation(input);
            }

            int start_idx = 0;
            int i, x;
            int input_len = input.Length;

            // Loop through the input string, finding any known words as we go.
            while ((start_idx >= 0) && (start_idx < input_len))
            {
                int found = -1;
                int fidx = start_idx;

                // In this loop, search the input data from our starting point and find
                // the closest token to us, using the longest match, case insensitive.
                for (i = 0; i < ECUWordDictionary.Length; i++)
                {
                    x = input.IndexOf(ECUWordDictionary[i], start_idx, StringComparison.InvariantCultureIgnoreCase);
                    if (x >= 0)
                    {
                        // The earliest match beats a longer one that starts later. At equal
                        // positions the longer word wins, so "idle" becomes "Idle" rather than
                        // "Id" followed by "le".
                        if (found == -1)
                        {
                            found = i;
                            fidx = x;
                        }
                        else if (x < fidx)
                        {
                            found = i;
                            fidx = x;
                        }
                        else if (x == fidx)
                        {
                            if (ECUWordDictionary[i].Length > ECUWordDictionary[found].Length)
                            {
                                // This helps where we have two tokens that are similar where one is
                                // a subset of the other (for example "TimingTable" and "Timing")
                                found = i;
                                fidx = x;
                            }
                        }
                    }
                }

                // If we did not find a token then we are done. Too bad. Add the rest of the
                // input to the output and leave.
                if (found == -1)
                {
                    result += input.Substring(start_idx);
                    return result;
                }

                // Any as to the gap between our start point and where this token was,
                // so we must preserve it
                if (fidx > start_idx)
                {
                    result += input.Substring(start_idx, fidx - start_idx);
                }

                // Substitute the token into the result
                result += ECUWordDictionary[found];

                // And wind ahead where the token was found.
                start_idx = fidx + ECUWordDictionary[found].Length;
            }

            return result;
        }

        /// <summary>
        /// Make a copy of the input string, but strip out all punctuation characters.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemovePunctuation(string input)
        {
            int i;
            string result = null;
            if (input == null || input == "")
            {
                return input;
            }

            for (i = 0; i < input.Length; i++)
            {
                // Every character up to and including space is dropped, so control characters go
                // too. Characters not listed, such as '-', ':' and '(', are kept.
                if (input[i] <= ' ')
                {
                    continue; // Skip whitespace characters
                }

                if (input[i] == '_')
                {
                    continue; // Skip bar characters
                }

                if (input[i] == '.')
                {
                    continue; // Skip dot characters
                }

                if (input[i] == '"')
                {
                    continue; // Skip double-quote characters
                }

                if (input[i] == '\'')
                {
                    continue; // Skip single-quote characters
                }

                if (input[i] == '.')
                {
                    continue; // Skip dot characters
                }

                if (input[i] == ';')
                {
                    continue; // Skip semicolon characters
                }

                if (input[i] == ',')
                {
                    continue; // Skip comma characters
                }

                if (input[i] == '&')
                {
                    continue; // Skip ampersand characters
                }

                if (input[i] == '!')
                {
                    continue; // Skip exclamation characters
                }

                if (input[i] == '?')
                {
                    continue; // Skip question characters
                }

                if (input[i] == '|')
                {
                    continue; // Skip bar characters
                }

                result += input[i];
            }

            // The result is null, not "", when every character was removed.
            return result;
        }

        /// <summary>
        /// Given an input string and one or more delimiters, return a list of values (and
        /// delimiters if desired) split from the input string by the delimiter ready for further
        /// processing.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="delimiters">Each item in this list is a delimiter. The parser does not pay
        /// attention to what precedes a delimiter so a delimiter of "Mid" can be used without having to
        /// worry about "Middle". Multiple characters in a delimiter are supported. Delimiters are
        /// evaluated in order, so if you require White Space splitting, ensure that " " is included
        /// after "\t" otherwise you end up with weird split outputs. </param>
        /// <param name="tokenisedelimiters"></param>
        /// <returns></returns>
        public static LinkedList<string> Split(string input, string[] delimiters, bool tokenisedelimiters, bool includeemptytokens)
        {
            int i;
            int delimitercount = 0;
            LinkedList<string> result = new LinkedList<string>();

            if (input == null || input == "")
            {
                return result;
            }

            delimitercount = 0;
            if (delimiters != null)
            {
                delimitercount = delimiters.Length;
            }

            // If no delimiters are specified it's a trivial split; we copy
            // the input and return it estragiht away.
            if (delimitercount == 0)
            {
                result.AddLast(input);
                return result;
            }

            {
                int x;
                int inputlength = input.Length;
                int lastsplit = 0;

                // In this loop, we are searching for our delimiters in the strings popping
                // tokens out into the list of strings as we go. Every trip around we search
                // for the nearest delimiter to our current start point and then pop that substring
                // out into the list.

                for (int startidx = 0; startidx < inputlength; startidx = lastsplit)
                {
                    int endidx = -1;
                    lastsplit = startidx;
                    int delim_idx = 0;

                    // Find nearest delimiter.
                    for (i = 0; i < delimitercount; i++)
                    {
                        // Matching is ordinal and case-sensitive. Every delimiter must be
                        // non-empty: an empty one matches at startidx without advancing.
                        x = input.IndexOf(delimiters[i], startidx, StringComparison.Ordinal);
                        if (x >= 0)
                        {
                            if (endidx == -1)
                            {
                                endidx = x;
                                lastsplit = x + delimiters[i].Length;
                                delim_idx = i;
                            }
                            else if (x < endidx)
                            {
                                endidx = x;
                                lastsplit = x + delimiters[i].Length;
                                delim_idx = i;
                            }
                        }
                    }

                    if (endidx == -1) // No more delimiters
                    {
                        string last = input.Substring(startidx);
                        last.Trim();
                        result.AddLast(last);
                        break;
                    }

                    // A delimiter right at startidx gives an empty token only when asked. "a,,b"
                    // with "," gives "a", "", "b". A trailing delimiter adds no empty token
                    // because the loop ends at the input length.
                    if (endidx > startidx)
                    {
                        string token = input.Substring(startidx, endidx - startidx);
                        token.Trim();
                        result.AddLast(token);
                    }
                    else if (includeemptytokens)
                    {
                        result.AddLast("");
                    }

                    // The delimiter text is added after its preceding token, keeping input order.
                    if (tokenisedelimiters)
                    {
                        result.AddLast(delimiters[delim_idx]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Separate a string that has the format "xyzzy:abc", the form that we use to define
        /// readable object names with an X element. This returns the "xyzzy" and "abc" strings
        /// in "left" and "right" respectively
        /// </summary>
        /// <param name="input"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static bool SingleSplit(string input, string delimiter, out string left, out string right)
        {
            left = null;
            right = null;

            if (input == null || input == "")
            {
                return false;
            }

            // The first occurrence splits, and both sides are trimmed. "key: val" with ":" gives
            // "key" and "val".
            int idx = input.IndexOf(delimiter);
            if (idx < 0)
            {
                // With no delimiter, the whole trimmed input goes to left and the method returns
                // false.
                left = input.Trim();
                return false;
            }

            else
            {
                // A delimiter at the start leaves left null; one at the very end leaves right
                // null.
                if (idx > 0)
                {
                    left = input.Substring(0, idx).Trim();
                }
                if (idx < (input.Length - 1))
                {
                    right = input.Substring((idx + delimiter.Length)).Trim();
                }
            }

            return true;
        }

        /// <summary>
        /// Separate a string that has the format "xyzzy=abc", the form that we use to define
        /// readable object names with an X element. This returns the "xyzzy" and "abc" strings
        /// in "left" and "right" respectively
        /// </summary>
        /// <param name="input"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static bool DoubleSplit(string input, string startdelimiter, string enddelimiter, out string left, out string mid, out string right)
        {
            left = null;
            mid = null;
            right = null;

            if (input == null || input == "")
            {
                return false;
            }

            int startidx = input.IndexOf(startdelimiter);
            // A start delimiter at the very end fails like a missing one.
            if (startidx < 0 || startidx == (input.Length - startdelimiter.Length))
            {
                left = input.Trim();
                return false;
            }

            int endidx = input.IndexOf(enddelimiter, (startidx + startdelimiter.Length));
            if (endidx < 0)
            {
                left = input.Trim();
                return false;
            }
            else
            {
                // Only left is trimmed. "a[b]c" with "[" and "]" gives "a", "b", "c". Adjacent
                // delimiters leave mid null and still return true.
                if (startidx > 0)
                {
                    left = input.Substring(0, startidx).Trim();
                }

                if (endidx > (startidx + startdelimiter.Length))
                {
                    mid = input.Substring((startidx + startdelimiter.Length), (endidx - startidx) - startdelimiter.Length);
                }

                if (endidx < (input.Length - enddelimiter.Length))
                {
                    right = input.Substring((endidx + enddelimiter.Length));
                }
            }

            return true;
        }

        /// <summary>
        /// This is a simplified double split where the new-command text is white space bounded instead
        /// of having a special splitting text.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool WhiteSpaceSplit(string input, out string left, out string right)
        {
            left = null;
            right = null;

            if (input == null || input == "")
            {
                return false;
            }

            // After trimming, the first space or tab splits. "cmd  arg one" gives "cmd" and "arg
            // one", and a single word returns false.
            input = input.Trim();

            int endidx = input.IndexOfAny(new char[] { ' ', '\t' });

            if (endidx < 0)
            {
                left = input;
                return false;
            }
            else
            {
                if (endidx > 0)
                {
                    left = input.Substring(0, endidx).Trim();
                }

                if (endidx < (input.Length - 1))
                {
                    right = input.Substring((endidx + 1)).Trim();
                }
            }

            return true;
        }

        /// <summary>
        /// For a given input string, return the text that is between two delimiters, trimmed
        /// of white space.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="startdelimiter"></param>
        /// <param name="enddelimiter"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool Between(string input, string startdelimiter, string enddelimiter, out string content)
        {

            string left, right;
            bool result = DoubleSplit(input, startdelimiter, enddelimiter, out left, out content, out right);
            // Content is null when the delimiters are adjacent or missing, even if the result is
            // true.
            if (content != null)
            {
                content = content.Trim();
            }
            return result;

        }

        /// <summary>
        /// Insert a number of tabs at the beginning of every line in a string.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="indentlevel"></param>
        /// <returns></returns>
        public static string IndentString(string text, int indentlevel)
        {
            string result = null;

            string indenttext = "";
            // A negative indent level makes PadLeft throw.
            indenttext = indenttext.PadLeft(indentlevel, '\t');

            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Every line is trimmed, which also removes '\r', and then ends with a bare "\n".
                // "a\r\nb" at level 1 gives "\ta\n\tb\n".
                result += String.Format("{0}{1}\n", indenttext, lines[i].Trim());
            }

            return result;
        }

        /// <summary>
        /// Convert a .NET CLI type name to an XML-friendly name, by removing the prefix from the
        /// namespace and replacing the first character with a lower-cased version.
        /// </summary>
        /// <param name="typename"></param>
        /// <param name="removeprefix"></param>
        /// <returns></returns>
        public static string TypeNameToXmlName(string typename, string removeprefix)
        {
            // If passed an invalid type name then just return what we were passed.
            if (typename == null || typename == "")
            {
                return typename;
            }

            string result; // That's what it's called after all...

            // First off strip off the namespace by searching for the rightmost
            // '.' character and remove it and everything up above. Note that there is
            // the corner case that we were passed an namespace-free name already.
            int idx = typename.LastIndexOf('.');
            result = typename;
            if (idx >= 0 || idx < (typename.Length - 1))
            {
                // When there is no '.', idx is -1 and this keeps the whole name.
                result = typename.Substring(idx + 1);
            }

            // This one's a little sketchyand could have a performance impact, so use with caution.
            // Strip the removeprefix from the type name, if present so that the output name does not
            // contain redundant class name information.
            if ((removeprefix != null) &&
                (removeprefix != "") &&
                (removeprefix.Length <= result.Length) &&
                ((String.Compare(removeprefix.Substring(0, removeprefix.Length), result.Substring(0, removeprefix.Length), true) == 0)))
            {
                if (removeprefix.Length < result.Length)
                {
                    result = result.Substring(removeprefix.Length);
                }
                else
                {
                    // A name equal to the prefix ends up null and is passed to EncodeName as null.
                    result = null; // Special case as there's nothing left...
                }
            }

            // Now lower-case the first character.
            if (result != null && result != "")
            {
                string temp = result;
                result = result[0].ToString().ToLower();
                if (temp.Length > 1)
                {
                    result += temp.Substring(1);
                }
            }

            // Finally, sanitise the output for the XML name lexer
            return XmlConvert.EncodeName(result);
        }

        /// <summary>
        /// Convert a natural language string into one that would form
        /// a valid xml name. "The quick brown fox" would become "theQuickBrownFox"
        /// and would run the risk of being passed through the TypeNameToXmlName again.
        /// I don't know, it just works that way.
        /// </summary>
        /// <param name="naturalname"></param>
        /// <param name="removeprefix"></param>
        /// <returns></returns>
        public static string NaturalNameToXmlName(string naturalname, string removeprefix)
        {
            // If passed an invalid type name then just return what we were passed.
            if (naturalname == null || naturalname == "")
            {
                return naturalname;
            }

            // Lower case everything and then upper case the second and subsequent words.
            naturalname = naturalname.ToLower();
            naturalname = CapitaliseAllWords(naturalname);

            // Remove all of the white space
            naturalname = naturalname.Replace(" ", "");
            naturalname = naturalname.Replace("\t", "");

            // Apply the type conversion function too
            return TypeNameToXmlName(naturalname, removeprefix);
        }

        /// <summary>
        /// For a given xml-friendly name, convert it back to a "natural" name. This does the opposite
        /// of NaturalNameToXmlName() above. Typically it is used in situations where there is not a
        /// "readable" version of a name and so it is derzved from the xml name; it lacks whitespace
        /// results in unformatted text entries in GUI, etc.
        /// </summary>
        /// <param name=""></param>
        /// <returns></returns>
        public static string XmlNameToNaturalName(string xmlname)
        {
            // If passed an invalid type name then just return what we were passed.
            if (xmlname == null || xmlname == "")
            {
                return xmlname;
            }

            // Trim off any escape codes from the XML serialiser
            xmlname = XmlConvert.DecodeName(xmlname);

            int i;
            string result;
            bool capitalised = false;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (i = 0; i < xmlname.Length; i++)
            {
                // An upper-case letter after a lower-case one starts a new word. A run of capitals
                // stays together, so "fuelECUMap" gives "Fuel ECUMap".
                if (xmlname[i] >= 'A' && xmlname[i] <= 'Z' ||
                    xmlname[i] >= '0' && xmlname[i] <= '1')
                {
                    if (!capitalised)
                    {
                        if (i > 0)
                        {
                            sb.Append(' ');
                            capitalised = true;
                        }
                    }
                }
                else
                {
                    capitalised = false;
                }

                // Only the first character is forced upper; no space goes before it.
                if ((i == 0) && (xmlname[0] >= 'a' && xmlname[0] <= 'z'))
                {
                    sb.Append(Char.ToUpper(xmlname[0]));
                }
                else
                {
                    sb.Append(xmlname[i]);
                }
            }

            result = sb.ToString();

            return result;
        }

        /// <summary>
        /// For a column name, knows to be in the format X-Y, chop it up and return the Y part.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveJoinedPrefix(string input, char join)
        {
            // The split is at the first join character, so "A-B-C" gives "B-C". A join at the end
            // returns the input unchanged.
            int idx = input.IndexOf(join);
            if (idx < 0)
            {
                return input;
            }

            if (idx == input.Length - 1)
            {
                return input;
            }

            return input.Substring(idx + 1);
        }

        /// <summary>
        /// Parameter keys cannot have arbitrary values, instead allow only a-z, A-Z, 0-9, underscore
        /// and brackets. Convert all non-conforming characters to "_". Happens in place.
        /// Returns false if the input is rejected as a key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool NormalizeKey(ref string key)
        {
            if ((key == "") || (key == null))
            {
                return false;
            }

            char ch;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < key.Length; i++)
            {
                ch = key[i];
                // Length is kept: each disallowed character becomes one '_'. "rpm limit%" becomes
                // "rpm_limit_". Unlike IsKeyValid, spaces are not trimmed first.
                if ((ch >= '0' && ch <= '9') ||
                     (ch >= 'A' && ch <= 'Z') ||
                     (ch >= 'a' && ch <= 'z') ||
                     (ch == '_') ||
                     (ch == '(') ||
                     (ch == ')'))
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append('_');
                }

            }

            key = sb.ToString();
            return true;
        }

        /// <summary>
        /// For a given key (as already loaded up), check to see if the key is valid.
        /// Parameter keys cannot have arbitrary values, instead allow only a-z, A-Z, 0-9
        /// and Underscore
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsKeyValid(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }

            // Leading and trailing spaces are trimmed before the check, so " key " counts as
            // valid.
            key = key.Trim();
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }

            for (int i = 0; i < key.Length; i++)
            {
                char ch = key[i];
                bool ch_valid = false;

                if ((ch >= '0' && ch <= '9') ||
                    (ch >= 'A' && ch <= 'Z') ||
                    (ch >= 'a' && ch <= 'z') ||
                    (ch == '_') ||
                    (ch == '(') ||
                    (ch == ')'))
                {
                    ch_valid = true;
                }

                if (!ch_valid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For a given input string, make sure that it starts with a certain character and has at least
        /// two more letters after that
        /// </summary>
        /// <param name="input"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool StartsWith(string input, char c)
        {
            if (input == null)
            {
                return false;
            }

            // The string needs at least one character after c.
            if (input.Length < 2)
            {
                return false;
            }

            if (input[0] != c)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For a given input String, search the trimmed input for the specific text, ignoring case.
        /// Returns -1 if the text was not found, or the starting character of the first match
        /// if it was.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="text"></param>
        /// <param name="ignorecase"></param>
        /// <returns></returns>
        public static int EndsWithString(string input, string text, bool ignorecase)
        {
            if (input == null || text == null)
            {
                return -1;
            }

            if (input.Length < text.Length)
            {
                return -1;
            }

            // The length check runs before trimming. The returned offset indexes the trimmed
            // string, and the match may be anywhere, not just at the end.
            input = input.Trim();
            int offset = input.IndexOf(text, 0, StringComparison.InvariantCultureIgnoreCase);

            return offset;
        }

        /// <summary>
        /// Takes a double and outputs a string that uses the requested number of decimal places.
        /// </summary>
        /// <param name="scaled"></param>
        /// <param name="decimalplaces"></param>
        /// <returns></returns>
        public static string FormatDouble(double scaled, int decimalplaces)
        {
            string format = String.Format("F{0}", decimalplaces);
            // "F2" on 3.14159 gives "3.14". The separator follows the current culture.
            return scaled.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

    }
}
