/*
 * Holds a named collection as a ref attribute and a list of rows. Ref is a typed field that
 * XmlSerializer reaches only through its string property.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2Collection
    {
        [XmlArrayItem("collectionRow")]
        public SerializableLinkedList<EC2CollectionRow> CollectionRows;

        [XmlIgnore] public string Ref;

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }
    }
}
