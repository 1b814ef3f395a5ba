/*
 * Records one change-list entry with label, time, user, organization, editing application, code
 * version and text lines, stored as XML attributes plus a nested list of lines. IsSame compares
 * the metadata but not Lines, and PostRead only restores the document root.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.EC3
{
    public class Ec3ChangeListItem : Ec3DocumentElement
    {
        [XmlAttribute("label")]
        public string Label { get; set; }
        [XmlAttribute("date")]
        public DateTime ChangeTime { get; set; }
        [XmlAttribute("user")]
        public string User { get; set; }
        [XmlAttribute("company")]
        public string Organization { get; set; }
        [XmlAttribute("editor")]
        public string Application { get; set; }
        [XmlAttribute("code")]
        public string CodeVersion { get; set; }

        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public SerializableLinkedList<string> Lines { get; set; }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }

        /// <summary>
        /// A null other gives false; strings compare by value, so two null fields count as equal.
        /// </summary>
        public bool IsSame(Ec3ChangeListItem other)
        {
            if (other == null) return false;
            if (this.Application != other.Application) return false;
            if (this.ChangeTime != other.ChangeTime) return false;
            if (this.CodeVersion != other.CodeVersion) return false;
            if (this.Label != other.Label) return false;
            if (this.Organization != other.Organization) return false;
            if (this.User != other.User) return false;
            return true;
        }
    }
}
