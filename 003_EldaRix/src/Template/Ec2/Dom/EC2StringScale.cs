/*
 * Maps a string scale to XML. Ref, numberOfStates and colourCoded are attributes converted through
 * the XmlTypeUtility string, int and boolean helpers. The items are written as stringScaleItem
 * entries inside a wrapper element named after the list field.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2StringScale {
    [XmlArrayItem("stringScaleItem")]
    public SerializableLinkedList<EC2StringScaleItem> StringScaleItems;

    [XmlIgnore]
    public string Ref;

    /// <summary>
    /// NumberOfStates is stored apart from StringScaleItems, and nothing in this class ties it to
    /// the list's count.
    /// </summary>
    [XmlIgnore]
    public int NumberOfStates;

    [XmlIgnore]
    public bool ColourCoded;
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("numberOfStates")]
    public virtual string serialized_NumberOfStates {
      get { return XmlTypeUtility.toIntString(NumberOfStates); }
      set { NumberOfStates = XmlTypeUtility.fromIntString(value); }
    }
    [XmlAttribute("colourCoded")]
    public virtual string serialized_ColourCoded {
      get { return XmlTypeUtility.toBooleanString(ColourCoded); }
      set { ColourCoded = XmlTypeUtility.fromBooleanString(value); }
    }
  }
}
