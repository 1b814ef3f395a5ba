/*
 * Declares the XML-serializable types of a calibration interface: a list of mapping vectors, each
 * holding its own list of modes keyed by a 64-bit value, and a list of controls whose
 * DefaultVectorRef names a vector by string. Each type stores the owning Ec3Document in PostRead
 * after reading, and the attributes give the XML names of the fields.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using EldaRix.Collections;
using System.ComponentModel;

namespace EldaRix.EC3
{
    public class Ec3CalibrationInterface : Ec3DocumentElement
    {
        [XmlArray("Vectors")]
        [XmlArrayItem("Vector")]
        public SerializableLinkedList<Ec3MappingVector> Vectors;

        [XmlArray("Controls")]
        [XmlArrayItem("Control")]
        public SerializableLinkedList<Ec3MappingControl> Controls;

        /// <summary>
        /// Only this element's root is stored; entries in Vectors and Controls are not visited
        /// here, so each one gets its root only when its own PostRead runs.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }

        /// <summary>
        /// Returns true for any non-null argument, because Vectors and Controls take no part in the
        /// comparison.
        /// </summary>
        public bool IsSame(Ec3CalibrationInterface other)
        {
            if(other == null) return false;

            return true;
        }
    }

    public class Ec3MappingVector : Ec3DocumentElement
    {
        [XmlAttribute("key")]
        public string Key;

        [XmlAttribute("dataref")]
        public string DataRef;

        [XmlElement("ModeRef")]
        public string ModeRef;

        [XmlElement("DefaultValue")]
        public UInt64 DefaultValue;

        [XmlElement("DefaultModeValue")]
        public UInt64 DefaultModeValue;

        [XmlElement("Identity")]
        public Ec3Identity Identity;

        [XmlArray("Modes")]
        [XmlArrayItem("Mode")]
        public SerializableLinkedList<Ec3MappingVectorMode> Modes;

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }
    }

    public class Ec3MappingVectorMode : Ec3DocumentElement
    {
        [XmlAttribute("value")]
        public UInt64 Value;

        [XmlElement("Identity")]
        public Ec3Identity Identity;

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }
    }

    public class Ec3MappingControl : Ec3DocumentElement
    {
        [XmlAttribute("dataRef")]
        public string DataRef;

        [XmlAttribute("defaultVectorRef")]
        public string DefaultVectorRef;

        [XmlElement("Identity")]
        public Ec3Identity Identity;

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }
    }
}
