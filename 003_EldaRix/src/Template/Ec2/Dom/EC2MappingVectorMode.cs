/*
 * Describes one entry in a mapping vector's mode list as three attributes: a language, an int
 * value and a title. Value converts through XmlTypeUtility's int helpers and the two strings
 * through its plain string helpers. An absent attribute leaves its field at 0 or null.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2MappingVectorMode
    {
        [XmlIgnore] public string Language;
        [XmlIgnore] public int Value;
        [XmlIgnore] public string Title;

        [XmlAttribute("language")]
        public virtual String serialized_Language
        {
            get { return XmlTypeUtility.toString(Language); }
            set { Language = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("value")]
        public virtual String serialized_Value
        {
            get { return XmlTypeUtility.toIntString(Value); }
            set { Value = XmlTypeUtility.fromIntString(value); }
        }

        [XmlAttribute("title")]
        public virtual String serialized_Title
        {
            get { return XmlTypeUtility.toString(Title); }
            set { Title = XmlTypeUtility.fromString(value); }
        }
    }
}
