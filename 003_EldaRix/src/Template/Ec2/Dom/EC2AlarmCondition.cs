/*
 * Models one alarm condition as five unsigned numbers and a string, each written as an attribute
 * of its element. Each typed field is marked XmlIgnore so XmlSerializer skips it. A paired string
 * property converts the field on the way out and back in through XmlTypeUtility's hex-binary or
 * plain string helpers. Code should work with the fields and leave the properties to the
 * serializer.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2AlarmCondition
    {
        [XmlIgnore] public ulong Page;
        [XmlIgnore] public ulong Segment;
        [XmlIgnore] public ulong Address;
        [XmlIgnore] public ulong Mask;
        [XmlIgnore] public ulong Target;
        [XmlIgnore] public string ShownVariable;

        /// <summary>
        /// If the page attribute is absent when reading, XmlSerializer never calls this setter and
        /// Page keeps 0; the same goes for segment, address, mask and target.
        /// </summary>
        [XmlAttribute("page")]
        public virtual String serialized_Page
        {
            get { return XmlTypeUtility.toHexBinaryString(Page); }
            set { Page = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("segment")]
        public virtual String serialized_Segment
        {
            get { return XmlTypeUtility.toHexBinaryString(Segment); }
            set { Segment = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("address")]
        public virtual String serialized_Address
        {
            get { return XmlTypeUtility.toHexBinaryString(Address); }
            set { Address = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("mask")]
        public virtual String serialized_Mask
        {
            get { return XmlTypeUtility.toHexBinaryString(Mask); }
            set { Mask = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("target")]
        public virtual String serialized_Target
        {
            get { return XmlTypeUtility.toHexBinaryString(Target); }
            set { Target = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("shownVariable")]
        public virtual String serialized_ShownVariable
        {
            get { return XmlTypeUtility.toString(ShownVariable); }
            set { ShownVariable = XmlTypeUtility.fromString(value); }
        }
    }
}
