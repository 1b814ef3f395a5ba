/*
 * Maps a numeric scale to and from XML. Each value lives in a plain field that XmlSerializer
 * skips. A public virtual string wrapper converts each field with XmlTypeUtility: doubles through
 * the double helpers, Precision through the int helpers, and Ref and Units through the string
 * helpers. The display, point and interval values and Precision become child elements. Ref, units,
 * scaleMinimum and scaleMaximum become attributes of the scale element.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2NumericScale {
    /// <summary>
    /// Code reads and writes these typed fields, but XmlSerializer sees only the serialized_
    /// wrappers below. A new value therefore needs both an XmlIgnore field and a matching wrapper
    /// before it reaches the XML.
    /// </summary>
    [XmlIgnore]
    public double DisplayMinimum;

    [XmlIgnore]
    public double DisplayMaximum;

    [XmlIgnore]
    public int Precision;

    [XmlIgnore]
    public double ScalePoints;

    [XmlIgnore]
    public double DisplayPoints;

    [XmlIgnore]
    public double ScaleInterval;

    [XmlIgnore]
    public double DisplayInterval;

    [XmlIgnore]
    public string Ref;

    [XmlIgnore]
    public string Units;

    /// <summary>
    /// ScaleMinimum and ScaleMaximum are written as attributes, while DisplayMinimum and
    /// DisplayMaximum are elements, so the two ranges sit in different places in the XML.
    /// </summary>
    [XmlIgnore]
    public double ScaleMinimum;

    [XmlIgnore]
    public double ScaleMaximum;
    /// <summary>
    /// When the displayMinimum element is absent on load, XmlSerializer never calls this setter, so
    /// DisplayMinimum keeps its default of 0.
    /// </summary>
    [XmlElement("displayMinimum")]
    public virtual string serialized_DisplayMinimum {
      get { return XmlTypeUtility.toDoubleString(DisplayMinimum); }
      set { DisplayMinimum = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlElement("displayMaximum")]
    public virtual string serialized_DisplayMaximum {
      get { return XmlTypeUtility.toDoubleString(DisplayMaximum); }
      set { DisplayMaximum = XmlTypeUtility.fromDoubleString(value); }
    }
    /// <summary>
    /// Precision is an int, so it round-trips through the int helpers instead of the double ones
    /// used by the neighbouring values.
    /// </summary>
    [XmlElement("precision")]
    public virtual string serialized_Precision {
      get { return XmlTypeUtility.toIntString(Precision); }
      set { Precision = XmlTypeUtility.fromIntString(value); }
    }
    [XmlElement("scalePoints")]
    public virtual string serialized_ScalePoints {
      get { return XmlTypeUtility.toDoubleString(ScalePoints); }
      set { ScalePoints = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlElement("displayPoints")]
    public virtual string serialized_DisplayPoints {
      get { return XmlTypeUtility.toDoubleString(DisplayPoints); }
      set { DisplayPoints = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlElement("scaleInterval")]
    public virtual string serialized_ScaleInterval {
      get { return XmlTypeUtility.toDoubleString(ScaleInterval); }
      set { ScaleInterval = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlElement("displayInterval")]
    public virtual string serialized_DisplayInterval {
      get { return XmlTypeUtility.toDoubleString(DisplayInterval); }
      set { DisplayInterval = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("units")]
    public virtual string serialized_Units {
      get { return XmlTypeUtility.toString(Units); }
      set { Units = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("scaleMinimum")]
    public virtual string serialized_ScaleMinimum {
      get { return XmlTypeUtility.toDoubleString(ScaleMinimum); }
      set { ScaleMinimum = XmlTypeUtility.fromDoubleString(value); }
    }
    [XmlAttribute("scaleMaximum")]
    public virtual string serialized_ScaleMaximum {
      get { return XmlTypeUtility.toDoubleString(ScaleMaximum); }
      set { ScaleMaximum = XmlTypeUtility.fromDoubleString(value); }
    }
  }
}
