using System;
using System.Collections.Generic;
using EldaRix.Collections;

namespace EldaRix.EC3
{
    /// <summary>
    /// Holds the title, abbreviated title and description for an open-design entity (i.e. Document, DataItem, etc.) in 
    /// an EC3 document
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Ec3Identity")]
    public class Ec3Identity : Ec3DocumentElement, IStringKeyedObject
    {
        /// <summary>
        /// The title (short name) for the entity
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("title")]
        public string Title { get; set; }

        /// <summary>
        /// The abbreviated title (short name) for the entity
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("abbrev")]
        public string AbbreviatedTitle { get; set; }

        /// <summary>
        /// The description (long name) for the entity
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("info")]
        public string Description { get; set; }

        /// <summary>
        /// The URL where the document may be found, optional
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("url")]
        public string DocumentUrl { get; set; }

        /// <summary>
        /// Alternate titles/abbreviations/descriptions for applications requiring terms in other languages
        /// </summary>
        [System.Xml.Serialization.XmlArray("LocalizedIdentities")]
        [System.Xml.Serialization.XmlArrayItem("LocalizedIdentity")]
        public KeyedList<Ec3Identity> LocalizedIdentities { get; set; }

        /// <summary>
        /// The key is not written as an XML attribute, so it does not round-trip through XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        protected string m_key;
        /// <summary>
        /// Assigning a different key raises KeyChanged with the old key, so any keyed list holding
        /// this object can re-index it. Assigning the same key raises nothing.
        /// </summary>
        public string Key
        {
            get { return m_key; }
            set { 
                string oldkey = m_key;
                m_key = value;

                if (oldkey != m_key && KeyChanged != null)
                {
                    KeyChanged(oldkey);
                }
            }
        }

        /// <summary>
        /// Falls back to this identity when the key is null or empty, when there are no localized
        /// identities, or when the key is not found. Callers therefore always get a usable
        /// identity.
        /// </summary>
        public Ec3Identity this[string key]
        {
            get
            {
                if (key == null || key == "") return this;
                if (LocalizedIdentities == null) return this;
                if (!LocalizedIdentities.ContainsKey(key)) return this;

                return LocalizedIdentities[key];
            }
        }

        public event EldaRix.Collections.IStringKeyedObjectKeyChangeHandler KeyChanged;

        // for serialization
        public Ec3Identity() { }

        public Ec3Identity(Ec3Document root, string title, string abbreviatedtitle, string description)
            : base(root)
        {
            this.Title = title;
            this.AbbreviatedTitle = abbreviatedtitle;
            this.Description = description;
        }

        public Ec3Identity(Ec3Document root, string title, string abbreviatedtitle)
            : base(root)
        {
            this.Title = title;
            this.AbbreviatedTitle = abbreviatedtitle;
        }

        public Ec3Identity(Ec3Document root, string title)
            : base(root)
        {
            this.Title = title;
        }

        public Ec3Identity(Ec3Document root)
            : base(root)
        {
        }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;

        }

        /// <summary>
        /// Compares all text fields and then the localized identities pairwise in order.
        /// </summary>
        public bool IsSame(Ec3Identity other)
        {
            if (other == null) return false;


            if (this.Title != other.Title) return false;
            if (this.AbbreviatedTitle != other.AbbreviatedTitle) return false;
            if (this.Description != other.Description) return false;
            if (this.DocumentUrl != other.DocumentUrl) return false;

            // One side having no localized list while the other has one counts as different, but
            // two empty lists count as the same.
            if ((this.LocalizedIdentities == null) != (other.LocalizedIdentities == null)) return false;

            if (this.LocalizedIdentities != null)
            {
                System.Collections.Generic.LinkedListNode<Ec3Identity> li = this.LocalizedIdentities.First;
                System.Collections.Generic.LinkedListNode<Ec3Identity> lj = other.LocalizedIdentities.First;

                // Stops at the shorter list, so lists of different lengths whose common part
                // matches are reported as the same.
                while (li != null && lj != null)
                {
                    if (!li.Value.IsSame(lj.Value)) return false;

                    li = li.Next;
                    lj = lj.Next;
                }
            }

			return true;
        }


    }


    /// <summary>
    /// An EC3 entity containing a list of keywords. The presence of a keyword means "true" for Boolean logic
    /// based on a list of keywords. For example, if a correction is active on all transmit sectors, then its
    /// keyword list might look like "txsct_hf txsct_lf txsct_pp txsct_si txsct_vslf". If the transmit setting
    /// were set to sonar head forward port, then the sonar would try to find a correction list entry that contained
    /// keyword "txs_fp" and not "txs_fs" and so on.
    /// </summary>
    public class Ec3KeywordList
    {
        [System.Xml.Serialization.XmlArray("Keywords")]
        [System.Xml.Serialization.XmlArrayItem("Keyword")]
        public SerializableLinkedList<string> Keywords;

        // for serialization only
        public Ec3KeywordList()
        {
            this.Keywords = new SerializableLinkedList<string>();
        }

        /// <summary>
        /// Merges a second keyword list with this one. For each keyword in the other list, if that keyword
        /// is not already present then its done added to this list.
        /// </summary>
        /// <param name="other"></param>
        public void Merge(Ec3KeywordList other)
        {
            // A null list is ignored.
            if (other == null) return;

            LinkedListNode<string> node = other.Keywords.First;

            while (node != null)
            {
                // Keywords from the other list are upper-cased before the check, so the merge adds
                // no duplicates regardless of case. Keywords already in this list are left in
                // their original case.
                if (!this.Keywords.Contains(node.Value.ToUpper()))
                {
                    this.Keywords.Add(node.Value.ToUpper());
                }

                node = node.Next;
            }

        }
    }
}
