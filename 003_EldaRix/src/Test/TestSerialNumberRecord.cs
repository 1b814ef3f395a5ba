/*
 * Pairs a serial number with a target key, which XmlSerializer writes as the serial and target
 * attributes of a TestSerialNumberRecord element.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test
{
    [XmlRoot("TestSerialNumberRecord")]
    public class TestSerialNumberRecord
    {
        [XmlAttribute("serial")]
        public int SerialNumber { get; set; }

        [XmlAttribute("target")]
        public string Target { get; set; }

        protected TestSerialNumberRecord() { }

        public TestSerialNumberRecord(int serial, string target)
        {
            // Accepts 1 through 99999999, at most eight digits; 0, negatives, and a null or empty
            // target throw.
            if(serial < 1 || serial > 99999999 || String.IsNullOrEmpty(target)) {
                throw new ArgumentException("Serial number or target key invalid.");
            }

            SerialNumber = serial;
            Target = target;
        }
    }
}
