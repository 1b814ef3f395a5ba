/*
 * Maps a code identifier, read from the code attribute, to a list of default data sets, and stores
 * the owning document in PostRead.
 */
using System.Xml.Serialization;
using System.Xml;
using EldaRix.Collections;

namespace EldaRix.EC3
{
    public class Ec3CodeUpgradeDefault : Ec3DocumentElement
    {
        [XmlAttribute("code")]
        public string CodeId { get; set; }

        [XmlArray("Sets")]
        [XmlArrayItem("Set")]
        public SerializableLinkedList<Ec3DefaultDataSet> Sets { get; set; }

        public override void PostRead(Ec3Document root)
        {
            this.m_root = root;
        }

        /// <summary>
        /// Equality rests on CodeId alone, and Sets are not compared. Two null CodeIds count as
        /// equal.
        /// </summary>
        public bool IsSame(Ec3CodeUpgradeDefault other)
        {
            if(other == null) return false;

            if( this.CodeId != other.CodeId ) return false;

            return true;
        }
    }
}
