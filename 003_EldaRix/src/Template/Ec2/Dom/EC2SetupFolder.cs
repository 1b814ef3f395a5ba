/*
 * Groups setup prototypes under a ref attribute; the list's wrapper element takes the member name
 * SetupPrototypes, and each entry is a setupPrototype element.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2SetupFolder
    {
        [XmlArrayItem("setupPrototype")]
        public SerializableLinkedList<EC2SetupPrototype> SetupPrototypes;

        [XmlIgnore] public string Ref;
        
        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }
    }
}
