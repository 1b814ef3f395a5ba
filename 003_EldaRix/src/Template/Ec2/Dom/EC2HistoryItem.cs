/*
 * Holds one history entry for XML: the line text becomes a child element and ref becomes an
 * attribute, each reached through a wrapper property that converts with the XmlTypeUtility string
 * helpers.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2HistoryItem {
    [XmlIgnore]
    public string HistoryItemLine;

    [XmlIgnore]
    public string Ref;
    [XmlElement("historyItemLine")]
    public virtual string serialized_HistoryItemLine {
      get { return XmlTypeUtility.toString(HistoryItemLine); }
      set { HistoryItemLine = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
  }
}
