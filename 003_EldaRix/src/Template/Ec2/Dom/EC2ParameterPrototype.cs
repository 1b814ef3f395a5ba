/*
 * Maps a parameter prototype to XML attributes. Ref, title, abbreviated and description pass
 * through the XmlTypeUtility string helpers, while disabled is an enum field that XmlSerializer
 * writes directly.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2ParameterPrototype {
    [XmlIgnore]
    public string Ref;

    [XmlIgnore]
    public string Title;

    [XmlIgnore]
    public string Abbreviated;

    [XmlIgnore]
    public string Description;

    /// <summary>
    /// Because it is serialized directly, XmlSerializer writes the enum member's name, or its
    /// XmlEnum name if one is set. An attribute value matching no member makes deserialization
    /// fail, and a missing attribute leaves the enum's default.
    /// </summary>
    [XmlAttribute("disabled")]
    public EC2ParameterPrototypeVisibility Disabled;
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("title")]
    public virtual string serialized_Title {
      get { return XmlTypeUtility.toString(Title); }
      set { Title = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("abbreviated")]
    public virtual string serialized_Abbreviated {
      get { return XmlTypeUtility.toString(Abbreviated); }
      set { Abbreviated = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("description")]
    public virtual string serialized_Description {
      get { return XmlTypeUtility.toString(Description); }
      set { Description = XmlTypeUtility.fromString(value); }
    }
  }
}
