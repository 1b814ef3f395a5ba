/*
 * Adds an Identity child, serialized as the "Identity" element, to a keyed document element, with
 * the key rules of its base.
 */
namespace EldaRix.EC3
{
    using System.Xml;
    using System.Xml.Serialization;
    using EldaRix.Collections;

    public abstract class Ec3DocumentNamedElement : Ec3DocumentKeyedElement
    {
        protected Ec3DocumentNamedElement()
        {
        }

        public Ec3DocumentNamedElement(Ec3Document root, string key)
            : base(root, key)
        {
        }

        [XmlElement("Identity")]
        public Ec3Identity Identity { get; set; }
    }
}
