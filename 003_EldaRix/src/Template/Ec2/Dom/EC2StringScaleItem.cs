/*
 * Maps one string scale entry to XML attributes. Language and text go through the XmlTypeUtility
 * string helpers, while mask, target and colour are ulong values converted with the hex-binary
 * helpers.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2StringScaleItem {
    [XmlIgnore]
    public string Language;

    [XmlIgnore]
    public string Text;

    /// <summary>
    /// Mask, Target and Colour are each stored and converted independently. The class does not
    /// combine them or check them against each other.
    /// </summary>
    [XmlIgnore]
    public ulong Mask;

    [XmlIgnore]
    public ulong Target;

    [XmlIgnore]
    public ulong Colour;
    [XmlAttribute("language")]
    public virtual string serialized_Language {
      get { return XmlTypeUtility.toString(Language); }
      set { Language = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("text")]
    public virtual string serialized_Text {
      get { return XmlTypeUtility.toString(Text); }
      set { Text = XmlTypeUtility.fromString(value); }
    }
    /// <summary>
    /// If the mask attribute is absent on load, XmlSerializer skips this setter and Mask stays 0.
    /// </summary>
    [XmlAttribute("mask")]
    public virtual string serialized_Mask {
      get { return XmlTypeUtility.toHexBinaryString(Mask); }
      set { Mask = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlAttribute("target")]
    public virtual string serialized_Target {
      get { return XmlTypeUtility.toHexBinaryString(Target); }
      set { Target = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlAttribute("colour")]
    public virtual string serialized_Colour {
      get { return XmlTypeUtility.toHexBinaryString(Colour); }
      set { Colour = XmlTypeUtility.fromHexBinaryString(value); }
    }
  }
}
