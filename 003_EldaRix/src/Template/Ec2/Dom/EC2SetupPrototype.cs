/*
 * Describes one setup prototype with three string attributes: ref, title and description. Each is
 * a typed field converted through XmlTypeUtility's plain string helpers by the property
 * XmlSerializer reads and writes. An absent attribute leaves its field null.
 */
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2SetupPrototype
    {
        [XmlIgnore] public string Ref;
        [XmlIgnore] public string Title;
        [XmlIgnore] public string Description;

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }
        
        [XmlAttribute("title")]
        public virtual String serialized_Title
        {
            get { return XmlTypeUtility.toString(Title); }
            set { Title = XmlTypeUtility.fromString(value); }
        }
        [XmlAttribute("description")]
        public virtual String serialized_Description
        {
            get { return XmlTypeUtility.toString(Description); }
            set { Description = XmlTypeUtility.fromString(value); }
        }
    }
}
