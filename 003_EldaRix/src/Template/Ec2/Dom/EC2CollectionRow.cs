/*
 * Wraps one string written as a collectionItem child element rather than an attribute; if that
 * element is absent on reading, CollectionItem stays null.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2CollectionRow
    {
        [XmlIgnore] public string CollectionItem;

        [XmlElement("collectionItem")]
        public virtual String serialized_CollectionItem
        {
            get { return XmlTypeUtility.toString(CollectionItem); }
            set { CollectionItem = XmlTypeUtility.fromString(value); }
        }
    }
}
