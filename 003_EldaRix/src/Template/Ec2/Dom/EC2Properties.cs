/*
 * Maps chip-level properties to and from XML. Every setting is a typed field hidden from
 * XmlSerializer and reached through a virtual string wrapper. Every numeric setting is a ulong
 * converted through the XmlTypeUtility hex-binary helpers, the two flags use the boolean helpers,
 * and ChipReservedFieldFormat uses the string helpers. Only chipStart and chipLength are
 * attributes; every other setting is a child element. Callers read the typed fields after
 * deserialization and set them before serialization.
 */
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
  public class EC2Properties {
    /// <summary>
    /// ChipCommentStart and ChipCommentLength are stored as two independent values. This class does
    /// not check them against each other or against ChipStart and ChipLength.
    /// </summary>
    [XmlIgnore]
    public ulong ChipCommentStart;

    [XmlIgnore]
    public ulong ChipCommentLength;

    [XmlIgnore]
    public ulong ChipIdPage;

    [XmlIgnore]
    public ulong ChipIdAddress;

    [XmlIgnore]
    public ulong ChipIdLength;

    /// <summary>
    /// EcuLogging is stored independently of the Log fields below. The class neither clears nor
    /// checks those offsets when the flag is false.
    /// </summary>
    [XmlIgnore]
    public bool EcuLogging;

    /// <summary>
    /// Each Log value is written as its own hex-binary element and read back on its own, so one
    /// missing element leaves only that field at 0.
    /// </summary>
    [XmlIgnore]
    public ulong LogStartPage;

    [XmlIgnore]
    public ulong LogConditionOffset;

    [XmlIgnore]
    public ulong LogInfoOffset;

    [XmlIgnore]
    public ulong LogParameterOffset;

    [XmlIgnore]
    public ulong LogDataOffset;

    [XmlIgnore]
    public ulong LogMemorySize;

    [XmlIgnore]
    public ulong LogEcuPage;

    /// <summary>
    /// KeyAddress and KeyPage are separate ulong settings, each converted through the hex-binary
    /// helpers with no link between them in this class.
    /// </summary>
    [XmlIgnore]
    public ulong KeyAddress;

    [XmlIgnore]
    public ulong KeyPage;

    [XmlIgnore]
    public ulong ChipReservedFieldStart;

    [XmlIgnore]
    public ulong ChipReservedFieldLength;

    /// <summary>
    /// ChipReservedFieldFormat is the only string setting here, so it alone goes through the string
    /// helpers rather than the hex-binary ones.
    /// </summary>
    [XmlIgnore]
    public string ChipReservedFieldFormat;

    [XmlIgnore]
    public ulong ChipAccessFieldPage;

    [XmlIgnore]
    public ulong ChipAccessFieldAddress;

    /// <summary>
    /// EnableProductionChip is stored apart from the Production fields below. Those values are
    /// serialized whether the flag is true or false.
    /// </summary>
    [XmlIgnore]
    public bool EnableProductionChip;

    [XmlIgnore]
    public ulong ProductionChipSegment;

    [XmlIgnore]
    public ulong ProductionChipAddress;

    [XmlIgnore]
    public ulong ProductionKeyOffset;

    /// <summary>
    /// ProductionKeyValue is a ulong like the addresses, so it round-trips through the same
    /// hex-binary helpers.
    /// </summary>
    [XmlIgnore]
    public ulong ProductionKeyValue;

    [XmlIgnore]
    public ulong ChipStart;

    [XmlIgnore]
    public ulong ChipLength;
    /// <summary>
    /// If this element is missing on load, the setter is never called and the field stays 0. The
    /// next save then writes whatever the hex-binary helper produces for 0.
    /// </summary>
    [XmlElement("chipCommentStart")]
    public virtual string serialized_ChipCommentStart {
      get { return XmlTypeUtility.toHexBinaryString(ChipCommentStart); }
      set { ChipCommentStart = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipCommentLength")]
    public virtual string serialized_ChipCommentLength {
      get { return XmlTypeUtility.toHexBinaryString(ChipCommentLength); }
      set { ChipCommentLength = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipIdPage")]
    public virtual string serialized_ChipIdPage {
      get { return XmlTypeUtility.toHexBinaryString(ChipIdPage); }
      set { ChipIdPage = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipIdAddress")]
    public virtual string serialized_ChipIdAddress {
      get { return XmlTypeUtility.toHexBinaryString(ChipIdAddress); }
      set { ChipIdAddress = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipIdLength")]
    public virtual string serialized_ChipIdLength {
      get { return XmlTypeUtility.toHexBinaryString(ChipIdLength); }
      set { ChipIdLength = XmlTypeUtility.fromHexBinaryString(value); }
    }
    /// <summary>
    /// The flag goes through the boolean helpers, so its text form in the XML is whatever those
    /// helpers produce and accept.
    /// </summary>
    [XmlElement("ecuLogging")]
    public virtual string serialized_EcuLogging {
      get { return XmlTypeUtility.toBooleanString(EcuLogging); }
      set { EcuLogging = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("logStartPage")]
    public virtual string serialized_LogStartPage {
      get { return XmlTypeUtility.toHexBinaryString(LogStartPage); }
      set { LogStartPage = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logConditionOffset")]
    public virtual string serialized_LogConditionOffset {
      get { return XmlTypeUtility.toHexBinaryString(LogConditionOffset); }
      set { LogConditionOffset = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logInfoOffset")]
    public virtual string serialized_LogInfoOffset {
      get { return XmlTypeUtility.toHexBinaryString(LogInfoOffset); }
      set { LogInfoOffset = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logParameterOffset")]
    public virtual string serialized_LogParameterOffset {
      get { return XmlTypeUtility.toHexBinaryString(LogParameterOffset); }
      set { LogParameterOffset = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logDataOffset")]
    public virtual string serialized_LogDataOffset {
      get { return XmlTypeUtility.toHexBinaryString(LogDataOffset); }
      set { LogDataOffset = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logMemorySize")]
    public virtual string serialized_LogMemorySize {
      get { return XmlTypeUtility.toHexBinaryString(LogMemorySize); }
      set { LogMemorySize = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("logEcuPage")]
    public virtual string serialized_LogEcuPage {
      get { return XmlTypeUtility.toHexBinaryString(LogEcuPage); }
      set { LogEcuPage = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("keyAddress")]
    public virtual string serialized_KeyAddress {
      get { return XmlTypeUtility.toHexBinaryString(KeyAddress); }
      set { KeyAddress = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("keyPage")]
    public virtual string serialized_KeyPage {
      get { return XmlTypeUtility.toHexBinaryString(KeyPage); }
      set { KeyPage = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipReservedFieldStart")]
    public virtual string serialized_ChipReservedFieldStart {
      get { return XmlTypeUtility.toHexBinaryString(ChipReservedFieldStart); }
      set { ChipReservedFieldStart = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipReservedFieldLength")]
    public virtual string serialized_ChipReservedFieldLength {
      get { return XmlTypeUtility.toHexBinaryString(ChipReservedFieldLength); }
      set { ChipReservedFieldLength = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipReservedFieldFormat")]
    public virtual string serialized_ChipReservedFieldFormat {
      get { return XmlTypeUtility.toString(ChipReservedFieldFormat); }
      set { ChipReservedFieldFormat = XmlTypeUtility.fromString(value); }
    }
    [XmlElement("chipAccessFieldPage")]
    public virtual string serialized_ChipAccessFieldPage {
      get { return XmlTypeUtility.toHexBinaryString(ChipAccessFieldPage); }
      set { ChipAccessFieldPage = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("chipAccessFieldAddress")]
    public virtual string serialized_ChipAccessFieldAddress {
      get { return XmlTypeUtility.toHexBinaryString(ChipAccessFieldAddress); }
      set { ChipAccessFieldAddress = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("enableProductionChip")]
    public virtual string serialized_EnableProductionChip {
      get { return XmlTypeUtility.toBooleanString(EnableProductionChip); }
      set { EnableProductionChip = XmlTypeUtility.fromBooleanString(value); }
    }
    [XmlElement("productionChipSegment")]
    public virtual string serialized_ProductionChipSegment {
      get { return XmlTypeUtility.toHexBinaryString(ProductionChipSegment); }
      set { ProductionChipSegment = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("productionChipAddress")]
    public virtual string serialized_ProductionChipAddress {
      get { return XmlTypeUtility.toHexBinaryString(ProductionChipAddress); }
      set { ProductionChipAddress = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("productionKeyOffset")]
    public virtual string serialized_ProductionKeyOffset {
      get { return XmlTypeUtility.toHexBinaryString(ProductionKeyOffset); }
      set { ProductionKeyOffset = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlElement("productionKeyValue")]
    public virtual string serialized_ProductionKeyValue {
      get { return XmlTypeUtility.toHexBinaryString(ProductionKeyValue); }
      set { ProductionKeyValue = XmlTypeUtility.fromHexBinaryString(value); }
    }
    /// <summary>
    /// chipStart and chipLength are the only attributes of this element. If a getter returns null,
    /// XmlSerializer omits that attribute.
    /// </summary>
    [XmlAttribute("chipStart")]
    public virtual string serialized_ChipStart {
      get { return XmlTypeUtility.toHexBinaryString(ChipStart); }
      set { ChipStart = XmlTypeUtility.fromHexBinaryString(value); }
    }
    [XmlAttribute("chipLength")]
    public virtual string serialized_ChipLength {
      get { return XmlTypeUtility.toHexBinaryString(ChipLength); }
      set { ChipLength = XmlTypeUtility.fromHexBinaryString(value); }
    }
  }
}
