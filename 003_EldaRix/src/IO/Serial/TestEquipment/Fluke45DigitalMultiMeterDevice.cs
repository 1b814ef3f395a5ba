/*
 * Drives a multimeter with text commands over a serial link. Each SwitchTo method calls
 * switchmeasurement, which resets the meter and selects a function with autorange, fast rate and
 * trigger mode 2, then records the mode. TakeMeasurement then triggers one reading and parses the
 * reply through the base class helpers. The public methods always use channel 0.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace EldaRix.IO.Serial.TestEquipment
{
    using Test.Model;

    public class Fluke45DigitalMultiMeterDevice : SerialIEE488TestEquipmentDevice
    {
        /// <summary>
        /// These range enums number from 1 because switchmeasurement sends any positive range as
        /// "RANGE n" and uses 0 or below for AUTO.
        /// </summary>
        public enum ResistanceRange
        {
            To_300Ohm=1,
            To_3kOhm=2,
            To_30kOhm=3,
            To_300kOhm=4,
            To_3MOhm=5,
            To_30MOhm=6,
            To_300MOhm=7
        }

        public enum VoltageRange
        {
            To_300mV=1,
            To_3V=2,
            To_30V=3,
            To_300V=4,
            To_1000V=5
        }

        public enum FrequencyRange
        {
            To_1000Hz=1,
            To_10kHz=2,
            To_100kHz=3,
            To_1000kHz=4,
            To_1MHz=5
        }

        public enum CurrentRange
        {
            To_30mA=1,
            To_100mA=2,
            To_10A=3
        }

        /// <summary>
        /// Stays None until switchmeasurement has sent a command; it records the requested mode,
        /// not one read back from the meter.
        /// </summary>
        public ElectricalMeasurementType CurrentMeasurementMode { get; protected set; } //< Stores the current operating mode

        public Fluke45DigitalMultiMeterDevice()
        {
            CurrentMeasurementMode = ElectricalMeasurementType.None;
        }

        public Boolean SwitchToMeasureDCVoltage()
        {
            return switchmeasurement(0, ElectricalMeasurementType.DCVoltage, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }
        public Boolean SwitchToMeasureACVoltage()
        {
            return switchmeasurement(0, ElectricalMeasurementType.ACVoltage, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }
        public Boolean SwitchToMeasureDCCurrent()
        {
            return switchmeasurement(0, ElectricalMeasurementType.DCCurrent, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }
        public Boolean SwitchToMeasureACCurrent()
        {
            return switchmeasurement(0, ElectricalMeasurementType.ACCurrent, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }
        public Boolean SwitchToMeasureResistance()
        {
            return switchmeasurement(0, ElectricalMeasurementType.Resistance, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }

        public Boolean SwitchToMeasureFrequency()
        {
            return switchmeasurement(0, ElectricalMeasurementType.Frequency, 0, DigitalMultimeterMeasurementRateMode.Fast);
        }
        public Nullable<Double> TakeMeasurement()
        {
            return takemeasurement(0);
        }

        /// <summary>
        /// For DCVoltage, range 0, Fast and channel 0 this builds "*RST;VDC; AUTO; RATE F; TRIGGER
        /// 2". It returns false only when the port is closed; an unsupported type or rate throws
        /// before anything is sent.
        /// </summary>
        protected Boolean switchmeasurement(Int32 channel, ElectricalMeasurementType measurementtype,Int32 range,DigitalMultimeterMeasurementRateMode rate)
        {
            Int32 n;

            if (!IsOpen)
                return false;

            StringBuilder builder = new StringBuilder();
            // *RST comes first so each switch starts from the meter's reset state before the
            // function is chosen.
            builder.Append("*RST;");

            switch (measurementtype)
            {
                case ElectricalMeasurementType.DCVoltage: builder.Append("VDC; "); break;
                case ElectricalMeasurementType.ACVoltage: builder.Append("VAC; "); break;
                case ElectricalMeasurementType.DCCurrent: builder.Append("ADC; "); break;
                case ElectricalMeasurementType.ACCurrent: builder.Append("AAC; "); break;
                case ElectricalMeasurementType.Resistance: builder.Append("OHMS; "); break;
                case ElectricalMeasurementType.Frequency: builder.Append("FREQ; "); break;
                default: throw new Exception("Fluke45DigitialMultimeterDevice switchmeasurement measurement type unsupported.");
            }
            if (range > 0)
                builder.Append(String.Format("RANGE {0}; ",range));
            else
                builder.Append("AUTO; ");

            Char ratecode;
            switch (rate)
            {
                case DigitalMultimeterMeasurementRateMode.Fast: ratecode = 'F'; break;
                case DigitalMultimeterMeasurementRateMode.Medium: ratecode = 'M'; break;
                case DigitalMultimeterMeasurementRateMode.Slow: ratecode = 'S'; break;
                default: throw new Exception("Fluke45DigitialMultimeterDevice switchmeasurement rate unsupported.");

            }
            builder.Append(String.Format("RATE {0}; ", ratecode));

            builder.Append("TRIGGER 2");
            // A channel above 1 is appended directly after the 2, so channel 2 gives "TRIGGER 22".
            if(channel>1)
                builder.Append(channel.ToString());

            sendcommand(builder.ToString());
            // Up to four reply bytes are read and dropped with no check of their content; true is
            // returned whatever arrives.
            this.ReadAndDiscard(4, out n, 2000, 1000);
            CurrentMeasurementMode = measurementtype;
            return true;
        }

        protected Nullable<Double> takemeasurement(Int32 channel)
        {
            if (!IsOpen)
                return null;

            // Channel 0 is treated as channel 1, so with channel 0 this sends "*TRG; VAL1?".
            String command = String.Format("*TRG; VAL{0}?", Math.Max(channel, 1));
            sendcommand(command);

            Byte[] data = new Byte[45];
            Int32 n;
            // Reads up to 45 bytes, stopping at a line feed (10); a reply without the terminator
            // gives null.
            if (!this.ReadWithTimeoutUntilChar(45, data, 10, out n, 1000, 50))
                return null;

            // Index 0 takes the first value in the reply.
            return getreturnvalue(data, n, 0);
        }
    }
}
