/*
 * Concrete settings records for five kinds of test equipment, each adding its own fields to the
 * shared key and on/off base. Every field is nullable, so a record can hold any subset of its
 * settings. Each field maps to a short XML attribute, except the relay list, which is an element.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Test.Model
{
    #region DigitalMultimeterModel

    [XmlRoot("digitalMultimeterModel")]
    public class DigitalMultimeterModel : TestEquipmentModel
    {
        [XmlAttribute("measureType")]
        public ElectricalMeasurementType? CurrentMeasurementType;

        [XmlAttribute("absoluteRange")]
        public double? Range;

        [XmlAttribute("rateMode")]
        public DigitalMultimeterMeasurementRateMode? Mode;

      

    }

    #endregion


    #region RelayControllerModel

    [XmlRoot("relayControllerModel")]
    public class RelayControllerModel : TestEquipmentModel
    {

        /// <summary>
        /// Written as an element named on, while IsOn in the base class uses an attribute of the
        /// same name.
        /// </summary>
        [XmlElement("on")]
        public SerializableLinkedList<int> ActiveRelays;

    }

    #endregion
    

    #region PowerSupplyUnitModel
    
    [XmlRoot("powerSupplyUnitModel")]
    public class PowerSupplyUnitModel : TestEquipmentModel
    {
        [XmlAttribute("mode")]
        public ElectricalCurrentMode? Mode;

        [XmlAttribute("volts")]
        public double? Voltage;

        [XmlAttribute("limit")]
        public double? CurrentLimit;

    }

    #endregion


    #region FunctionGeneratorModel

    /// <summary>
    /// Waveform shape plus frequency, amplitude and offset as plain doubles; this class fixes no
    /// unit for them.
    /// </summary>
    [XmlRoot("functionGeneratorModel")]
    public class FunctionGeneratorModel : TestEquipmentModel
    {
        [XmlAttribute("wave")]
        public FunctionGeneratorWaveformType? Waveform;

        [XmlAttribute("frequency")]
        public double? Frequency;

        [XmlAttribute("amplitude")]
        public double? Amplitude;

        [XmlAttribute("offset")]
        public double? Offset;

    }

    #endregion



    #region OscilloscopeModel

    [XmlRoot("oscilloscopeModel")]
    public class OscilloscopeModel : TestEquipmentModel
    {
        [XmlAttribute("minvolts")]
        public double? MinimumVoltage;

        [XmlAttribute("maxvolts")]
        public double? MaximumVoltage;

        [XmlAttribute("timediv")]
        public double? MillisecondsPerSample;

        [XmlAttribute("trigpercent")]
        public double? TriggerLevelPercentage;

        [XmlAttribute("trigmode")]
        public OscilloscopeTriggerMode? TriggerMode;

        [XmlAttribute("trigdirection")]
        public OscilloscopeTriggerDirection? TriggerDirection;

        /// <summary>
        /// The only free-text setting here; the other trigger settings are enum values.
        /// </summary>
        [XmlAttribute("trigsource")]
        public string TriggerSource;

    }

    #endregion





}
