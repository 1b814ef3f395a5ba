/*
 * Talks to a pressure gauge with line-based text commands. It overrides readreturnstring so
 * replies end at a carriage return. ResetDevice stops streaming and clears status. The unit
 * setters send a unit and confirm it by querying it back. The measurement methods send a query and
 * parse the number, returning null when there is no reply or the text does not parse.
 */
using System;
using System.IO.Ports;

namespace EldaRix.IO.Serial.TestEquipment
{
    public class OmegaDPG4000PressureGauge:SerialIEE488TestEquipmentDevice
    {
        /// <summary>
        /// SetPressureUnit sends these names as text, except Kgcm2, which goes out as "Kg/cm2"; Cel
        /// and Far are temperature units.
        /// </summary>
        public enum Units
        {
            Psi,
            Bar,
            mBar,
            Kgcm2,
            InH2O4C,
            InH2O20C,
            InH2O60F,
            mH2O4C,
            MH2O20C,
            cmH2O4C,
            cmH2O20C,
            ftH2O4C,
            ftH2O20C,
            ftH2O60F,
            Inhg0C,
            mmhg0C,
            kpal,
            Far,
            Cel
        } // Not exhausted list - see manual

        public enum ErrorCode
        {
            NumericParameterExpected=101,
            TooManySignificantDigitsEntered=102,
            InvalidUnitsOrParameterReceived=103,
            EntryIsAboveUpperLimit=105,
            EntryIsBelowLowerLimit=106,
            RequiredParameterMissing=108,
            InvalidPressureUnitReceived=109,
            UnknownCommandReceived=117,
            SerialInputBufferOverflow=120,
            TooManyCommandLineEntries=121,
            PressureModuleNotConnected=122
        }
 
        public OmegaDPG4000PressureGauge() {}

        /// <summary>
        /// The read's own result is ignored; only the count n decides whether a reply arrived.
        /// </summary>
        protected override string readreturnstring(int maxchars, int firsttimeout, int nexttimeout)
        {
            Int32 n;
            Byte[] response = new Byte[maxchars];
            ReadWithTimeoutUntilChar(maxchars, response, 13, out n, firsttimeout, nexttimeout);
            if (n == 0)
                return null;
            return getreturnstring(response, n,0);
        }

        /// <summary>
        /// Stops streamed output and clears status, then waits 500 ms before returning.
        /// </summary>
        public override void ResetDevice()
        {
            sendcommand("STREAM_OFF");
            sendcommand("*CLS");
            sendcommand("HC_AUTO_OFF");
            System.Threading.Thread.Sleep(500);
        }

        public Boolean SetPressureUnit(Units unit)
        {
            // Temperature units are rejected here; they are handled by SetTemperatureUnit.
            if(unit==Units.Cel || unit==Units.Far)
                return false;
            String unitString;
            if(unit==Units.Kgcm2)
                unitString="Kg/cm2";
            else
                unitString=unit.ToString();

            String cmd=String.Format("PRES_UNIT {0}",unitString);
            sendcommand(cmd);
            sendcommand("PRES_UNIT?");
            // The match ignores case, and a missing reply (null) counts as a mismatch, so the
            // method returns false.
            String engUnit = readreturnstring(16, 1000, 100);
            if (String.Compare(engUnit, unitString, true) != 0)
                return false;
            return true;
        }

        public Boolean SetTemperatureUnit(Units unit)
        {
            // Only Cel and Far pass; their names go out unchanged, e.g. "TEMP_UNIT Cel".
            if (unit != Units.Cel && unit != Units.Far)
                return false;
            String unitString = unit.ToString();
            String cmd = String.Format("TEMP_UNIT {0}", unitString);
            sendcommand(cmd);
            sendcommand("TEMP_UNIT?");
            String engUnit = readreturnstring(16, 1000, 100);
            if (String.Compare(engUnit, unitString, true)!=0)
                return false;
            return true;
        }

        public Nullable<Double> TakePressureMeasurement()
        {
            String cmd = "VAL?";
            sendcommand(cmd);
            String response = readreturnstring(64, 500, 50);
            if (String.IsNullOrEmpty(response))
                return null;
            try
            {
                String val, engunit;
                // The reply holds a value and a unit; only the value is parsed, with invariant
                // culture so a dot is the decimal separator.
                StringUtility.SingleSplit(response, ",", out val, out engunit);
                Double d = System.Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
                return d;
            }
            catch
            {
                // A parse failure gives null, the same as no reply.
                return null;
            }
        }

        public Nullable<Double> TakeTemperatureMeasurement()
        {
            String cmd = "TEMP?";
            sendcommand(cmd);
            String response = readreturnstring(64, 500, 50);
            if (String.IsNullOrEmpty(response))
                return null;
            try
            {
                // Upper-casing lets both unit spellings be stripped: "23.5Cel" becomes "23.5" and
                // parses to 23.5.
                response = response.ToUpper();
                response = response.Replace("CEL", "");
                response = response.Replace("FAR", "");
                Double d = System.Convert.ToDouble(response, System.Globalization.CultureInfo.InvariantCulture);
                return d;
            }
            catch
            {
                return null;
            }
        }
    }
}
