/*
 * Holds a named enumeration and turns it into a CodeDOM enum declaration. The enumeration is
 * either read from an XML schema definition or built from a list of strings. The XElement
 * constructor reads each "enumeration" descendant's value attribute into Items and its
 * documentation into ItemRemarks at the same index, and reads the definition's own documentation
 * into Remarks. GenerateCode then emits one enum member per item, pairing each member with its
 * remark by position, and adds the type to the given namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.CodeDom;
using EldaRix.Document.XMLSchema;

namespace EldaRix.Document.XMLSchema
{
    public class TokenizationSchemaEnumeration
    {
        #region Member Variables
        [XmlIgnore]
        public XName Name;
        [XmlAttribute("name")]
        public string NameText
        {
            // Mirrors Name for XML serialization, so a null or empty string and a null Name
            // convert to each other.
            get { return Name == null ? null : Name.ToString(); }
            set { Name = string.IsNullOrEmpty(value) ? null : XName.Get(value); }
        }
        [XmlArrayItem("item")]
        [XmlArray("items")]
        public string[] Items;
        [XmlElement("remarks")]
        public string Remarks;
        /// <summary>
        /// Not serialized. It runs parallel to Items, so entry i documents Items[i].
        /// </summary>
        [XmlIgnore]
        public string[] ItemRemarks;
        protected TokenizationSchema Owner;
        #endregion
        #region Constructors
        protected TokenizationSchemaEnumeration()
        {
            //Used by The XML Serializer
        }
        public TokenizationSchemaEnumeration(TokenizationSchema owner, XName name, IEnumerable<string> items)
        {
            this.Owner = owner;
            this.Name = name;
            // The items sequence is enumerated twice, once by Count and once by the foreach.
            // ItemRemarks is sized to match Items, but its entries are left null.
            this.Items = new string[items.Count()];
            this.ItemRemarks = new string[this.Items.Length];
            int count = 0;
            foreach (string item in items)
            {
                this.Items[count++] = item;
            }
        }
        public TokenizationSchemaEnumeration(TokenizationSchema owner, XElement definition)
        {
            this.Owner = owner;
            // The name attribute is resolved to a full name through the owner. If the attribute is
            // missing, the call to Value throws.
            this.Name = this.Owner.GetFullyQualifiedDataType(definition.Attribute("name").Value);

            // Descendants searches every depth, so enumeration facets anywhere under the
            // definition are collected in document order.
            var enumerations = definition.Descendants(owner.SchemaNamespace + "enumeration");
            this.Items = new string[enumerations.Count()];
            this.ItemRemarks = new string[enumerations.Count()];

            int count = 0;
            foreach (var enumeration in enumerations)
            {
                this.Items[count] = enumeration.Attribute("value").Value;
                // The remark is stored at the same index as its value, which keeps the two arrays
                // aligned for GenerateCode.
                this.ItemRemarks[count] = XmlTypeUtility.GetDocumentationFromSchemaNode(owner.SchemaNamespace,enumeration);
                count++;
            }

            this.Remarks = XmlTypeUtility.GetDocumentationFromSchemaNode(owner.SchemaNamespace, definition);
        }
        #endregion
        #region Methods
        public CodeTypeDeclaration GenerateCode(CodeNamespace ns, string prefix)
        {

            string valueName;

            // With prefix "Doc" and local name "status", the type name is "Doc" +
            // CapitaliseFirstWord("status"). A null or empty prefix gives just the capitalised
            // local name.
            if (prefix == null || prefix == "")
            {
                valueName = StringUtility.CapitaliseFirstWord(this.Name.LocalName);
            }
            else
            {
                valueName = prefix + StringUtility.CapitaliseFirstWord(this.Name.LocalName);
            }


            // Define an enum
            CodeTypeDeclaration type = new CodeTypeDeclaration(valueName);
            type.IsEnum = true;

            

            // Enum Members
            int count = 0;
            foreach (string item in Items)
            {
                CodeMemberField member = new CodeMemberField();
                // Spaces become underscores before capitalising, so "in progress" becomes
                // CapitaliseFirstWord("in_progress"). Other characters pass through unchanged.
                member.Name = StringUtility.CapitaliseFirstWord(item.Replace(' ', '_'));

                // The count advances once per item so each member takes the remark at its own
                // index. If ItemRemarks were shorter than Items, this indexing would throw.
                CodeCommentStatementCollection comments = XmlTypeUtility.GetCodeComments(this.ItemRemarks[count++]);
                if (comments != null)
                {
                    member.Comments.AddRange(comments);
                }

                type.Members.Add(member);
                 
            }


            // Comments

                CodeCommentStatementCollection typeComments = XmlTypeUtility.GetCodeComments(this.Remarks);
                if (typeComments != null)
                {
                    type.Comments.AddRange(typeComments);
                }



            

            // The type is added to the namespace here and also returned to the caller.
            ns.Types.Add(type);
            

            return type;
        }
        #endregion
    }
}
