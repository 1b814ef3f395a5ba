/*
 * Defines the XML-serializable node types of a tokenization schema: an abstract node and an
 * attribute subclass. The node holds a name, a data type, remarks and optional inName/outName
 * overrides. Its Parent and Owner links are set only by a constructor and are left out of
 * serialization. The attribute subclass can be built from an XElement definition, which resolves
 * its type through the owning schema.
 */
namespace EldaRix.Document.XMLSchema
{
    #region Using Directives

    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;


    #endregion
    #region TokenizationSchemaNode

    [XmlRoot("node")] // Note: This is needed in lieu of using XmlElement tags in a subclass, or [XmlInclude], etc.
    [XmlInclude(typeof(TokenizationSchema))]
    [XmlInclude(typeof(TokenizationSchemaElement))]
    [XmlInclude(typeof(TokenizationSchemaAttribute))]
    public abstract class TokenizationSchemaNode
    {
        [XmlAttribute("name")]
        public string Name;                     // The original name of the parameter

        /// <summary>
        /// XName is not written directly; DataTypeName carries it as a string in both directions.
        /// </summary>
        [XmlIgnore]
        public XName DataType;                  // The datatype of the parameter

        [XmlElement("dataType")]
        public string DataTypeName
        {
            // A null DataType round-trips as a null string, and on read an empty or null string
            // gives a null DataType. For example, "{urn:x}int" parses to namespace urn:x with
            // local name int.
            get { return DataType == null ? null : DataType.ToString(); }
            set { DataType = string.IsNullOrEmpty(value) ? null : XName.Get(value); }
        }

        [XmlElement("remarks")]
        public string Remarks;

        /// <summary>
        /// Readonly, so only a constructor can set it, and nodes built by the parameterless
        /// constructor keep Parent and Owner null.
        /// </summary>
        [XmlIgnore]
        public readonly TokenizationSchemaNode Parent;                      // Parent in the Schema

        [XmlIgnore]
        public readonly TokenizationSchema Owner;                 // The top level structure with all the methods

        // These override the defaults, if necessary

        [XmlElement("inName")]
        public string InName;

        [XmlElement("outName")]
        public string OutName;

        [XmlIgnore]
        public string SerializedName
        {
            get
            {
                // Falls back to Name when InName is null or empty, for example Name "count" with
                // InName "" returns "count".
                if (InName == null || InName == "")
                    return Name;
                else
                    return InName;
            }
        }

        [XmlIgnore]
        public string DeserializedName
        {
            get
            {
                // Same fallback as SerializedName, but driven by OutName.
                if (OutName == null || OutName == "")
                    return Name;
                else
                    return OutName;
            }
        }

        #region Constructors

        protected TokenizationSchemaNode()
        {
        }

        public TokenizationSchemaNode(
            TokenizationSchemaNode parent,
            TokenizationSchema root,
            string name
            )
        {
            Parent = parent;
            Owner = root;
            Name = name;
        }

        #endregion
    }

    #endregion

    #region TokenizationSchemaAttribute
    
    [XmlRoot("attribute")] // Also ensures it goes in the proper spot when doing xmlserialization
    public class TokenizationSchemaAttribute : TokenizationSchemaNode
    {
        #region Constructors

        protected TokenizationSchemaAttribute()
        {

        }

        public TokenizationSchemaAttribute(
            TokenizationSchemaNode parent,
            TokenizationSchema root,
            string name
            )
            : base(parent, root, name)
        {

        }

        public TokenizationSchemaAttribute(
            XElement definition,
            TokenizationSchemaElement parent,
            TokenizationSchema owner
            )
            : base(parent, owner, null)
        {
            // The definition must carry a "name" attribute, because a missing one makes Attribute
            // return null and the Value access throws.
            Name = definition.Attribute("name").Value;
            XAttribute att = definition.Attribute("type");
            if (att != null)
            {
                // The type attribute is optional, and when it is absent DataType stays null.
                DataType = owner.GetFullyQualifiedDataType(att.Value);
            }

            // inName and outName are read only from the owner's RENTEVAN namespace, not from
            // unqualified attributes.
            att = definition.Attribute(owner.RENTEVANNameSpace + "inName");
            if (att != null)
            {
                InName = att.Value;
            }

            att = definition.Attribute(owner.RENTEVANNameSpace + "outName");
            if (att != null)
            {
                OutName = att.Value;
            }
        }
        #endregion
    }

    #endregion
}
