/*
 * Carries a mapping vector's settings in three groups plus a list of selectable modes. The first
 * group is page and sector, the second a set of mode values (byte count, page, sector, address and
 * default), and the third the ref, english, numberOfBytes, address and defaultValue attributes.
 * The first two groups are child elements and the last is attributes. Every scalar is a typed
 * XmlIgnore field paired with a string property that converts through XmlTypeUtility, so code uses
 * the fields and XmlSerializer uses the properties.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2MappingVector
    {
        /// <summary>
        /// Page and Sector here are independent of ModePage and ModeSector; nothing in the class
        /// copies one pair into the other, so each must be set on its own.
        /// </summary>
        [XmlIgnore] public ulong Page;
        [XmlIgnore] public ulong Sector;
        [XmlIgnore] public int ModeNumberOfBytes;
        [XmlIgnore] public ulong ModePage;
        [XmlIgnore] public ulong ModeSector;
        [XmlIgnore] public ulong ModeAddress;
        [XmlIgnore] public ulong DefaultModeValue;

        /// <summary>
        /// With no XmlArray name, the wrapper element takes the member name: three modes serialize
        /// as a MappingVectorModes element holding three mappingVectorMode elements. A null list
        /// writes no wrapper at all.
        /// </summary>
        [XmlArrayItem("mappingVectorMode")]
        public SerializableLinkedList<EC2MappingVectorMode> MappingVectorModes;

        [XmlIgnore] public string Ref;
        [XmlIgnore] public string English;
        [XmlIgnore] public int NumberOfBytes;
        [XmlIgnore] public ulong Address;
        [XmlIgnore] public ulong DefaultValue;

        [XmlElement("page")]
        public virtual String serialized_Page
        {
            get { return XmlTypeUtility.toHexBinaryString(Page); }
            set { Page = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("sector")]
        public virtual String serialized_Sector
        {
            get { return XmlTypeUtility.toHexBinaryString(Sector); }
            set { Sector = XmlTypeUtility.fromHexBinaryString(value); }
        }

        /// <summary>
        /// ModeNumberOfBytes is the only Mode field using the int helpers; the other four use the
        /// hex-binary ones.
        /// </summary>
        [XmlElement("modeNumberOfBytes")]
        public virtual String serialized_ModeNumberOfBytes
        {
            get { return XmlTypeUtility.toIntString(ModeNumberOfBytes); }
            set { ModeNumberOfBytes = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("modePage")]
        public virtual String serialized_ModePage
        {
            get { return XmlTypeUtility.toHexBinaryString(ModePage); }
            set { ModePage = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("modeSector")]
        public virtual String serialized_ModeSector
        {
            get { return XmlTypeUtility.toHexBinaryString(ModeSector); }
            set { ModeSector = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("modeAddress")]
        public virtual String serialized_ModeAddress
        {
            get { return XmlTypeUtility.toHexBinaryString(ModeAddress); }
            set { ModeAddress = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("defaultModeValue")]
        public virtual String serialized_DefaultModeValue
        {
            get { return XmlTypeUtility.toHexBinaryString(DefaultModeValue); }
            set { DefaultModeValue = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("english")]
        public virtual String serialized_English
        {
            get { return XmlTypeUtility.toString(English); }
            set { English = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("numberOfBytes")]
        public virtual String serialized_NumberOfBytes
        {
            get { return XmlTypeUtility.toIntString(NumberOfBytes); }
            set { NumberOfBytes = XmlTypeUtility.fromIntString(value); }
        }

        [XmlAttribute("address")]
        public virtual String serialized_Address
        {
            get { return XmlTypeUtility.toHexBinaryString(Address); }
            set { Address = XmlTypeUtility.fromHexBinaryString(value); }
        }

        /// <summary>
        /// DefaultValue goes through the hex-binary helpers like Address, not the int helpers of
        /// NumberOfBytes; when the attribute is absent it stays 0.
        /// </summary>
        [XmlAttribute("defaultValue")]
        public virtual String serialized_DefaultValue
        {
            get { return XmlTypeUtility.toHexBinaryString(DefaultValue); }
            set { DefaultValue = XmlTypeUtility.fromHexBinaryString(value); }
        }
    }
}
