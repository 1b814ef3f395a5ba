/*
 * Describes one setup definition item. Four int cell numbers are written as child elements, and a
 * target name with page, segment and address is written as attributes. The typed fields are
 * XmlIgnore'd and mirrored by string properties that convert through XmlTypeUtility: int helpers
 * for the cells and hex-binary helpers for the three ulongs.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2SetupDefinitionItem
    {
        /// <summary>
        /// Nothing here checks that a start cell is at or below its end cell, or that the target
        /// and source spans match in length. An element absent on reading leaves its cell at 0.
        /// </summary>
        [XmlIgnore] public int TargetStartCell;
        [XmlIgnore] public int TargetEndCell;
        [XmlIgnore] public int SourceStartCell;
        [XmlIgnore] public int SourceEndCell;

        [XmlIgnore] public string Target;
        [XmlIgnore] public ulong Page;
        [XmlIgnore] public ulong Segment;
        [XmlIgnore] public ulong Address;

        [XmlElement("targetStartCell")]
        public virtual String serialized_TargetStartCell
        {
            get { return XmlTypeUtility.toIntString(TargetStartCell); }
            set { TargetStartCell = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("targetEndCell")]
        public virtual String serialized_TargetEndCell
        {
            get { return XmlTypeUtility.toIntString(TargetEndCell); }
            set { TargetEndCell = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("sourceStartCell")]
        public virtual String serialized_SourceStartCell
        {
            get { return XmlTypeUtility.toIntString(SourceStartCell); }
            set { SourceStartCell = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("sourceEndCell")]
        public virtual String serialized_SourceEndCell
        {
            get { return XmlTypeUtility.toIntString(SourceEndCell); }
            set { SourceEndCell = XmlTypeUtility.fromIntString(value); }
        }

        /// <summary>
        /// Target is plain text, while Page, Segment and Address use the same hex-binary helpers
        /// EC2AlarmCondition uses for its attributes of those names.
        /// </summary>
        [XmlAttribute("target")]
        public virtual String serialized_Target
        {
            get { return XmlTypeUtility.toString(Target); }
            set { Target = XmlTypeUtility.fromString(value); }
        }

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
    }
}
