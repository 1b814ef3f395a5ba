/*
 * Holds document-wide properties under one element: data size, base segment and offset, plus
 * optional comment field, internal data and checksum sections. Several sections expose an
 * Ec3DataItem property backed by an Ec3Binding, and only the binding is written to XML. Setting a
 * data item builds a new binding with the current root, setting null drops the binding, and
 * reading returns the binding's source item. PostRead passes the root down to each section and
 * binding present, so it must run after deserialization and before bound items are read.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using EldaRix.UI;
using EldaRix.Collections;

namespace EldaRix.EC3
{
    public class Ec3Properties : Ec3DocumentElement
    {
        [XmlAttribute("datasize")]
        public UInt32 DataSize { get; set; }

        [XmlAttribute("basesegment")]
        public UInt16 DataSegmentAddress { get; set; }

        [XmlAttribute("baseoffset")]
        public UInt16 DataOffsetAddress { get; set; }

        [XmlElement("CommentFieldProperties")]
        public Ec3CommentFieldProperties CommentField { get; set; }

        [XmlElement("InternalDataProperties")]
        public Ec3InternalDataProperties InternalData { get; set; }
        
        [XmlElement("ChecksumProperties")]
        public Ec3ChecksumProperties ChecksumProperties { get; set; }

        protected Ec3Properties()
        {
        }

        public Ec3Properties(Ec3Document root)
            : base(root)
        {
        }

        /// <summary>
        /// Each section is optional and is skipped when it was absent from the XML.
        /// </summary>
        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
            if (CommentField != null)
            {
                CommentField.PostRead(root);
            }
            if (InternalData != null)
            {
                InternalData.PostRead(root);
            }
            if (ChecksumProperties != null)
            {
                ChecksumProperties.PostRead(root);
            }
        }
    }

    /// <summary>
    /// Plain attribute values; PostRead only restores the root.
    /// </summary>
    [XmlRoot("InternalDataProperties")]
    public class Ec3InternalDataProperties : Ec3DocumentElement
    {
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }
        [XmlAttribute("codesegment")]
        public UInt16 CodeSegment { get; set; }
        [XmlAttribute("codeoffset")]
        public UInt16 CodeOffset { get; set; }
        [XmlAttribute("flagoffset")]
        public UInt32 FlagOffset { get; set; }
        [XmlAttribute("flagvalue")]
        public Byte FlagValue { get; set; }

        protected Ec3InternalDataProperties()
        {
        }

        public Ec3InternalDataProperties(Ec3Document root)
            : base(root)
        {
        }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }
    }

    [XmlRoot("CommentFieldProperties")]
    public class Ec3CommentFieldProperties : Ec3DocumentElement
    {

        [XmlElement("Source")]
        public Ec3Binding CommentFieldReference { get; set; }
        /// <summary>
        /// The setter builds the binding with m_root, so it depends on the root being set first.
        /// </summary>
        [XmlIgnore]
        public Ec3DataItem Data
        {
            get
            {
                if (CommentFieldReference == null) return null;
                return CommentFieldReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    CommentFieldReference = null;
                    return;
                }
                CommentFieldReference = new Ec3Binding(m_root, value);
            }
        }

        protected Ec3CommentFieldProperties()
        {
        }

        /// <summary>
        /// A null data item is rejected; otherwise it is bound at once through the Data setter.
        /// </summary>
        public Ec3CommentFieldProperties(Ec3Document root, Ec3DataItem dataitem)
            : base(root)
        {
            if (dataitem == null)
            {
                throw new System.Exception("Ec3CommentFieldProperties() - Attempt to create with null dataitem.");
            }

            this.Data = dataitem;
            
        }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
            if (CommentFieldReference != null)
            {
                CommentFieldReference.PostRead(root);
            }
        }
    }

    [XmlRoot("ChecksumProperties")]
    public class Ec3ChecksumProperties : Ec3DocumentElement
    {
        [XmlAttribute("sumtype")]
        public Ec3ChecksumType SumType { get; set; }

        /// <summary>
        /// Only this binding has an explicit element name; the other four bindings are written
        /// under their property names, which is the XmlSerializer default.
        /// </summary>
        [XmlElement("Static")]
        public Ec3Binding StaticReference { get; set; }
        [XmlIgnore]
        public Ec3DataItem StaticChecksum {
            get
            {
                if (StaticReference == null) return null;
                return StaticReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    StaticReference = null;
                    return;
                }
                StaticReference = new Ec3Binding(m_root, value);
            }
        }

        public Ec3Binding SystemCalculatedReference { get; set; }
        [XmlIgnore]
        public Ec3DataItem SystemCalculated
        {
            get
            {
                if (SystemCalculatedReference == null) return null;
                return SystemCalculatedReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    SystemCalculatedReference = null;
                    return;
                }
                SystemCalculatedReference = new Ec3Binding(m_root, value);
            }
        }

        public Ec3Binding UserCalculatedReference { get; set; }
        [XmlIgnore]
        public Ec3DataItem UserCalculated
        {
            get
            {
                if (UserCalculatedReference == null) return null;
                return UserCalculatedReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    UserCalculatedReference = null;
                    return;
                }
                UserCalculatedReference = new Ec3Binding(m_root, value);
            }
        }

        public Ec3Binding SystemStaticReportReference { get; set; }
        [XmlIgnore]
        public Ec3DataItem SystemStaticReport
        {
            get
            {
                if (SystemStaticReportReference == null) return null;
                return SystemStaticReportReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    SystemStaticReportReference = null;
                    return;
                }
                SystemStaticReportReference = new Ec3Binding(m_root, value);
            }
        }

        public Ec3Binding UserStaticReportReference { get; set; }
        [XmlIgnore]
        public Ec3DataItem UserStaticReport
        {
            get
            {
                if (UserStaticReportReference == null) return null;
                return UserStaticReportReference.SourceDataItem;
            }
            set
            {
                if (value == null)
                {
                    UserStaticReportReference = null;
                    return;
                }
                UserStaticReportReference = new Ec3Binding(m_root, value);
            }
        }
        [XmlElement("Region")]
        public Ec3DataRegion CheckedArea { get; set; }

        protected Ec3ChecksumProperties()
        {
        }

        /// <summary>
        /// Both the region and the checksum item are required; the item is stored as the static
        /// checksum binding.
        /// </summary>
        public Ec3ChecksumProperties(Ec3Document root, Ec3DataRegion area, Ec3DataItem checksum)
            : base(root)
        {

            if (area == null || checksum == null)
            {
                throw new System.Exception("Ec3ChecksumProperties() - Invalid input.");
            }

            this.StaticChecksum = checksum;
            CheckedArea = area;
        }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
            // The static binding is required at this point; the other four are optional and
            // skipped when absent.
            StaticReference.PostRead(root);
            if (SystemCalculatedReference != null) SystemCalculatedReference.PostRead(root);
            if (UserCalculatedReference != null) UserCalculatedReference.PostRead(root);
            if (SystemStaticReportReference != null) SystemStaticReportReference.PostRead(root);
            if (UserStaticReportReference != null) UserStaticReportReference.PostRead(root);
        }
    }

    /// <summary>
    /// A plain value type that is not a document element, so it holds no root and needs no
    /// PostRead.
    /// </summary>
    public class Ec3DataRegion
    {
        [XmlAttribute("class")]
        public EldaRix.IO.DataClass Class{get;set;}
        [XmlAttribute("startseg")]
        public UInt16 StartSegment { get; set; }
        [XmlAttribute("startaddr")]
        public UInt16 StartAddress { get; set; }
        [XmlAttribute("memoryregion")]
        public UInt32 Size { get; set; }

        /// <summary>
        /// Both the start offset and the size must be even; the segment is not considered. Start
        /// 0x1000 with size 0x200 gives true, and start 0x1001 gives false.
        /// </summary>
        public bool IsWordAligned
        {
            get
            {
                if (StartAddress % 2 == 0 && Size % 2 == 0) return true;
                return false;
            }
        }

        protected Ec3DataRegion(){}
        /// <summary>
        /// Zero size is rejected here; the parameterless constructor used for deserialization does
        /// not check this.
        /// </summary>
        public Ec3DataRegion(EldaRix.IO.DataClass cls, UInt16 startseg, UInt16 startaddr, UInt32 size)
        {
            if (size == 0)
            {
                throw new System.Exception("Ec3DataRegion() - zero size.");
            }
            Class = cls;
            StartSegment = startseg;
            StartAddress = startaddr;
            Size = size;
        }
    }
}
