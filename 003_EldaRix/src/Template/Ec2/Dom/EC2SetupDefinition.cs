/*
 * Groups setup definition items under ref and source attributes, both typed fields reached through
 * converting properties. The items list has no XmlArray name, so its wrapper element is
 * SetupDefinitionItems and each entry is a setupDefinitionItem element.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2SetupDefinition
    {
        [XmlArrayItem("setupDefinitionItem")]
        public SerializableLinkedList<EC2SetupDefinitionItem> SetupDefinitionItems;

        [XmlIgnore] public string Ref;
        [XmlIgnore] public string Source;

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("source")]
        public virtual String serialized_Source
        {
            get { return XmlTypeUtility.toString(Source); }
            set { Source = XmlTypeUtility.fromString(value); }
        }
    }
}
