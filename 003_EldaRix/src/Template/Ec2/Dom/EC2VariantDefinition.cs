/*
 * Describes a variant definition through 27 values: 23 child elements, from numberOfDimensions to
 * proteausColour, followed by four attributes: ref, base, tag and english. Every value is a typed
 * XmlIgnore field mirrored by a string property that XmlSerializer uses. The property picks an
 * XmlTypeUtility pair by type: int helpers for the two counts, hex-binary for the five ulongs,
 * boolean for the four flags and plain string for the sixteen strings. Code reads and sets the
 * fields, and the properties only translate them to and from XML text.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2VariantDefinition
    {
        /// <summary>
        /// NumberOfDimensions and BytesPerCell are the only int-converted members; an absent
        /// element leaves either at 0.
        /// </summary>
        [XmlIgnore] public int NumberOfDimensions;
        [XmlIgnore] public int BytesPerCell;
        /// <summary>
        /// Address is a child element here, whereas EC2MappingControl and EC2MappingVector write
        /// their Address as an attribute; the same converters apply either way.
        /// </summary>
        [XmlIgnore] public ulong Address;
        /// <summary>
        /// These four fields take their element names exactly as written in the attributes below,
        /// and each is plain text converted by the string helpers.
        /// </summary>
        [XmlIgnore] public string _X0030_;
        [XmlIgnore] public string _X0031_;
        [XmlIgnore] public string _X0032_;
        [XmlIgnore] public string _X0033_;
        [XmlIgnore] public string Main;
        [XmlIgnore] public string Trim;
        /// <summary>
        /// Page, Sector and DataClass join Address and ProteausColour as the five hex-binary
        /// members; an absent element leaves each at 0.
        /// </summary>
        [XmlIgnore] public ulong Page;
        [XmlIgnore] public ulong Sector;
        [XmlIgnore] public ulong DataClass;
        /// <summary>
        /// Signed, DummyVariable, UseCheckbox and Proteaus are the four boolean members, converted
        /// by the boolean helpers; an absent element leaves each false.
        /// </summary>
        [XmlIgnore] public bool Signed;
        /// <summary>
        /// The three Parameter and three Index slots are separate strings. Nothing in this class
        /// ties how many of them are set to NumberOfDimensions, so code must check each for null.
        /// </summary>
        [XmlIgnore] public string Parameter1;
        [XmlIgnore] public string Parameter2;
        [XmlIgnore] public string Parameter3;
        [XmlIgnore] public string Index1;
        [XmlIgnore] public string Index2;
        [XmlIgnore] public string Index3;
        [XmlIgnore] public bool DummyVariable;
        [XmlIgnore] public bool UseCheckbox;
        /// <summary>
        /// Proteaus and ProteausColour are stored separately; ProteausColour keeps its own value
        /// whether or not Proteaus is true.
        /// </summary>
        [XmlIgnore] public bool Proteaus;
        [XmlIgnore] public ulong ProteausColour;
        /// <summary>
        /// These last four are attributes of the variant definition element, not children; the
        /// string property pairs at the end of the class carry them.
        /// </summary>
        [XmlIgnore] public string Ref;
        [XmlIgnore] public string Base;
        [XmlIgnore] public string Tag;
        [XmlIgnore] public string English;

        /// <summary>
        /// Each property below is what XmlSerializer sees for the field of the same name above. Its
        /// getter converts the field to text when writing, and its setter, called only when the
        /// element or attribute is present, converts it back.
        /// </summary>
        [XmlElement("numberOfDimensions")]
        public virtual String serialized_NumberOfDimensions
        {
            get { return XmlTypeUtility.toIntString(NumberOfDimensions); }
            set { NumberOfDimensions = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("bytesPerCell")]
        public virtual String serialized_BytesPerCell
        {
            get { return XmlTypeUtility.toIntString(BytesPerCell); }
            set { BytesPerCell = XmlTypeUtility.fromIntString(value); }
        }

        [XmlElement("address")]
        public virtual String serialized_Address
        {
            get { return XmlTypeUtility.toHexBinaryString(Address); }
            set { Address = XmlTypeUtility.fromHexBinaryString(value); }
        }

        /// <summary>
        /// The element name must match the string given here character for character, since
        /// XmlSerializer matches names exactly; renaming the C# member alone does not change the
        /// XML.
        /// </summary>
        [XmlElement("_x0030_")]
        public virtual String serialized__X0030_
        {
            get { return XmlTypeUtility.toString(_X0030_); }
            set { _X0030_ = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("_x0031_")]
        public virtual String serialized__X0031_
        {
            get { return XmlTypeUtility.toString(_X0031_); }
            set { _X0031_ = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("_x0032_")]
        public virtual String serialized__X0032_
        {
            get { return XmlTypeUtility.toString(_X0032_); }
            set { _X0032_ = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("_x0033_")]
        public virtual String serialized__X0033_
        {
            get { return XmlTypeUtility.toString(_X0033_); }
            set { _X0033_ = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("main")]
        public virtual String serialized_Main
        {
            get { return XmlTypeUtility.toString(Main); }
            set { Main = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("trim")]
        public virtual String serialized_Trim
        {
            get { return XmlTypeUtility.toString(Trim); }
            set { Trim = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("page")]
        public virtual String serialized_Page
        {
            get { return XmlTypeUtility.toHexBinaryString(Page); }
            set { Page = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("sector")]
        public virtual String serialized_Sector
        {
            get { return XmlTypeUtility.toHexBinaryString(Sector); }
            set { Sector = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlElement("dataClass")]
        public virtual String serialized_DataClass
        {
            get { return XmlTypeUtility.toHexBinaryString(DataClass); }
            set { DataClass = XmlTypeUtility.fromHexBinaryString(value); }
        }

        /// <summary>
        /// A value the boolean helper cannot parse is handled inside XmlTypeUtility, not here; this
        /// setter only stores what that helper returns.
        /// </summary>
        [XmlElement("signed")]
        public virtual String serialized_Signed
        {
            get { return XmlTypeUtility.toBooleanString(Signed); }
            set { Signed = XmlTypeUtility.fromBooleanString(value); }
        }

        [XmlElement("parameter1")]
        public virtual String serialized_Parameter1
        {
            get { return XmlTypeUtility.toString(Parameter1); }
            set { Parameter1 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("parameter2")]
        public virtual String serialized_Parameter2
        {
            get { return XmlTypeUtility.toString(Parameter2); }
            set { Parameter2 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("parameter3")]
        public virtual String serialized_Parameter3
        {
            get { return XmlTypeUtility.toString(Parameter3); }
            set { Parameter3 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("index1")]
        public virtual String serialized_Index1
        {
            get { return XmlTypeUtility.toString(Index1); }
            set { Index1 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("index2")]
        public virtual String serialized_Index2
        {
            get { return XmlTypeUtility.toString(Index2); }
            set { Index2 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("index3")]
        public virtual String serialized_Index3
        {
            get { return XmlTypeUtility.toString(Index3); }
            set { Index3 = XmlTypeUtility.fromString(value); }
        }

        [XmlElement("dummyVariable")]
        public virtual String serialized_DummyVariable
        {
            get { return XmlTypeUtility.toBooleanString(DummyVariable); }
            set { DummyVariable = XmlTypeUtility.fromBooleanString(value); }
        }

        [XmlElement("useCheckbox")]
        public virtual String serialized_UseCheckbox
        {
            get { return XmlTypeUtility.toBooleanString(UseCheckbox); }
            set { UseCheckbox = XmlTypeUtility.fromBooleanString(value); }
        }

        [XmlElement("proteaus")]
        public virtual String serialized_Proteaus
        {
            get { return XmlTypeUtility.toBooleanString(Proteaus); }
            set { Proteaus = XmlTypeUtility.fromBooleanString(value); }
        }

        /// <summary>
        /// ProteausColour converts through the hex-binary helpers like the addresses, so here it
        /// holds a plain number with no colour structure of its own.
        /// </summary>
        [XmlElement("proteausColour")]
        public virtual String serialized_ProteausColour
        {
            get { return XmlTypeUtility.toHexBinaryString(ProteausColour); }
            set { ProteausColour = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("ref")]
        public virtual String serialized_Ref
        {
            get { return XmlTypeUtility.toString(Ref); }
            set { Ref = XmlTypeUtility.fromString(value); }
        }

        /// <summary>
        /// Base is only stored here; nothing in this class resolves it against another definition.
        /// </summary>
        [XmlAttribute("base")]
        public virtual String serialized_Base
        {
            get { return XmlTypeUtility.toString(Base); }
            set { Base = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("tag")]
        public virtual String serialized_Tag
        {
            get { return XmlTypeUtility.toString(Tag); }
            set { Tag = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("english")]
        public virtual String serialized_English
        {
            get { return XmlTypeUtility.toString(English); }
            set { English = XmlTypeUtility.fromString(value); }
        }
    }
}
