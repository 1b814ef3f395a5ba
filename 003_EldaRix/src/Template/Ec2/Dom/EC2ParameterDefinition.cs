/*
 * Maps one parameter definition to and from XML. Every value lives in a plain field hidden from
 * XmlSerializer and is exposed through a virtual string property that converts it with
 * XmlTypeUtility. Strings use the string helpers, ulong values the hex-binary helpers, bools the
 * boolean helpers and ints the int helpers. Ref, numberOfDimensions, bytesPerCell, address and
 * _x0030_ are written as attributes and the rest as child elements. Code works on the typed
 * fields; the wrappers only come into play during serialization.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2ParameterDefinition {
    /// <summary>
    /// The XML names come from the strings in the XmlElement and XmlAttribute attributes below, not
    /// from these field names. Renaming a field leaves the XML unchanged, but editing one of those
    /// strings changes what is read and written.
    /// </summary>
    [XmlIgnore]
    public string _X0031_;

    [XmlIgnore]
    public string _X0032_;

    [XmlIgnore]
    public string _X0033_;

    [XmlIgnore]
    public string Main;

    [XmlIgnore]
    public string Trim;

    /// <summary>
    /// Page, Sector, DataClass, ProteausColour and Address are ulong and use the hex-binary
    /// helpers. The other integer members, NumberOfDimensions and BytesPerCell, are int and use the
    /// int helpers.
    /// </summary>
    [XmlIgnore]
    public ulong Page;

    [XmlIgnore]
    public ulong Sector;

    [XmlIgnore]
    public ulong DataClass;

    /// <summary>
    /// Bool members start false and stay false when their element is missing on load, because
    /// XmlSerializer then skips the setter.
    /// </summary>
    [XmlIgnore]
    public bool Signed;

    [XmlIgnore]
    public string Parameter1;

    [XmlIgnore]
    public string Parameter2;

    [XmlIgnore]
    public string Parameter3;

    [XmlIgnore]
    public string Index1;

    [XmlIgnore]
    public string Index2;

    [XmlIgnore]
    public string Index3;

    [XmlIgnore]
    public bool DummyVariable;

    [XmlIgnore]
    public bool UseCheckbox;

    [XmlIgnore]
    public string VariantTitle;

    [XmlIgnore]
    public bool Proteaus;

    [XmlIgnore]
    public ulong ProteausColour;

    [XmlIgnore]
    public string Ref;

    /// <summary>
    /// NumberOfDimensions and BytesPerCell are plain int attributes. This class enforces no range
    /// on them, so whatever the int helper returns is kept as is.
    /// </summary>
    [XmlIgnore]
    public int NumberOfDimensions;

    [XmlIgnore]
    public int BytesPerCell;

    [XmlIgnore]
    public ulong Address;

    [XmlIgnore]
    public string _X0030_;
    /// <summary>
    /// Virtual, so a subclass may override how this element is produced or parsed. The setter runs
    /// only if the element appears in the XML being read.
    /// </summary>
    [XmlElement("_x0031_")]
    public virtual string serialized__X0031_ {
      get { return XmlTypeUtility.toString(_X0031_); }
      set { _X0031_ = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("_x0032_")]
    public virtual string serialized__X0032_ {
      get { return XmlTypeUtility.toString(_X0032_); }
      set { _X0032_ = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("_x0033_")]
    public virtual string serialized__X0033_ {
      get { return XmlTypeUtility.toString(_X0033_); }
      set { _X0033_ = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("main")]
    public virtual string serialized_Main {
      get { return XmlTypeUtility.toString(Main); }
      set { Main = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("trim")]
    public virtual string serialized_Trim {
      get { return XmlTypeUtility.toString(Trim); }
      set { Trim = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("page")]
    public virtual string serialized_Page {
      get { return XmlTypeUtility.toHexBinaryString(Page); }
      set { Page = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("sector")]
    public virtual string serialized_Sector {
      get { return XmlTypeUtility.toHexBinaryString(Sector); }
      set { Sector = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("dataClass")]
    public virtual string serialized_DataClass {
      get { return XmlTypeUtility.toHexBinaryString(DataClass); }
      set { DataClass = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("signed")]
    public virtual string serialized_Signed {
      get { return XmlTypeUtility.toBooleanString(Signed); }
      set { Signed = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("parameter1")]
    public virtual string serialized_Parameter1 {
      get { return XmlTypeUtility.toString(Parameter1); }
      set { Parameter1 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("parameter2")]
    public virtual string serialized_Parameter2 {
      get { return XmlTypeUtility.toString(Parameter2); }
      set { Parameter2 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("parameter3")]
    public virtual string serialized_Parameter3 {
      get { return XmlTypeUtility.toString(Parameter3); }
      set { Parameter3 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("index1")]
    public virtual string serialized_Index1 {
      get { return XmlTypeUtility.toString(Index1); }
      set { Index1 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("index2")]
    public virtual string serialized_Index2 {
      get { return XmlTypeUtility.toString(Index2); }
      set { Index2 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("index3")]
    public virtual string serialized_Index3 {
      get { return XmlTypeUtility.toString(Index3); }
      set { Index3 = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("dummyVariable")]
    public virtual string serialized_DummyVariable {
      get { return XmlTypeUtility.toBooleanString(DummyVariable); }
      set { DummyVariable = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("useCheckbox")]
    public virtual string serialized_UseCheckbox {
      get { return XmlTypeUtility.toBooleanString(UseCheckbox); }
      set { UseCheckbox = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("variantTitle")]
    public virtual string serialized_VariantTitle {
      get { return XmlTypeUtility.toString(VariantTitle); }
      set { VariantTitle = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("proteaus")]
    public virtual string serialized_Proteaus {
      get { return XmlTypeUtility.toBooleanString(Proteaus); }
      set { Proteaus = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("proteausColour")]
    public virtual string serialized_ProteausColour {
      get { return XmlTypeUtility.toHexBinaryString(ProteausColour); }
      set { ProteausColour = XmlTypeUtility.fromHexBinaryString(value); }
    }
    /// <summary>
    /// Attributes come from these wrappers. If a getter returns null, XmlSerializer leaves that
    /// attribute out of the output.
    /// </summary>
    [XmlAttribute("ref")]
    public virtual string serialized_Ref {
      get { return XmlTypeUtility.toString(Ref); }
      set { Ref = XmlTypeUtility.fromString(value); }
    }
    [XmlAttribute("numberOfDimensions")]
    public virtual string serialized_NumberOfDimensions {
      get { return XmlTypeUtility.toIntString(NumberOfDimensions); }
      set { NumberOfDimensions = XmlTypeUtility.fromIntString(value); }
    }
    [XmlAttribute("bytesPerCell")]
    public virtual string serialized_BytesPerCell {
      get { return XmlTypeUtility.toIntString(BytesPerCell); }
      set { BytesPerCell = XmlTypeUtility.fromIntString(value); }
    }
    /// <summary>
    /// Address is an attribute while Page and Sector are elements. All three use the same
    /// hex-binary conversion but sit in different places in the XML.
    /// </summary>
    [XmlAttribute("address")]
    public virtual string serialized_Address {
      get { return XmlTypeUtility.toHexBinaryString(Address); }
      set { Address = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlAttribute("_x0030_")]
    public virtual string serialized__X0030_ {
      get { return XmlTypeUtility.toString(_X0030_); }
      set { _X0030_ = XmlTypeUtility.fromString(value); }
    }
  }
}
