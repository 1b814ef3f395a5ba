/*
 * Carries a mapping control's page, sector, default vector, ref, english, byte count and address.
 * These are split between child elements (page, sector, defaultVector) and attributes (ref,
 * english, numberOfBytes, address). Each typed field is hidden from XmlSerializer and reached
 * through a string property that converts with XmlTypeUtility: hex-binary helpers for the ulongs,
 * int helpers for the byte count and plain string helpers for text.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2MappingControl
    {
        [XmlIgnore] public ulong Page;
        [XmlIgnore] public ulong Sector;
        [XmlIgnore] public string DefaultVector;

        [XmlIgnore] public string Ref;
        [XmlIgnore] public string English;
        [XmlIgnore] public int NumberOfBytes;
        [XmlIgnore] public ulong Address;

        /// <summary>
        /// Page and Sector are child elements while Address, also a ulong, is an attribute; moving
        /// a member between XmlElement and XmlAttribute changes the XML this class accepts and
        /// produces.
        /// </summary>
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

        [XmlElement("defaultVector")]
        public virtual String serialized_DefaultVector
        {
            get { return XmlTypeUtility.toString(DefaultVector); }
            set { DefaultVector = XmlTypeUtility.fromString(value); }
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

        /// <summary>
        /// A numberOfBytes attribute that is absent on reading leaves NumberOfBytes at 0, since the
        /// setter is never called.
        /// </summary>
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
    }
}
