/*
 * Maps a folder to XML. Its ref and information attributes pass through the XmlTypeUtility string
 * helpers, and its prototypes are written as parameterPrototype items inside a wrapper element
 * named after the list field.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2ParameterFolder {
    /// <summary>
    /// Nothing in this class creates the list, so it stays null until deserialization or a caller
    /// fills it.
    /// </summary>
    [XmlArrayItem("parameterPrototype")]
    public SerializableLinkedList<EC2ParameterPrototype> ParameterPrototypes;

    [XmlIgnore]
    public string Ref;

    [XmlIgnore]
    public string Information;
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("information")]
    public virtual string serialized_Information {
      get { return XmlTypeUtility.toString(Information); }
      set { Information = XmlTypeUtility.fromString(value); }
    }
  }
}
