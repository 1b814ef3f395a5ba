/*
 * Maps a named schema simpleType to the built-in XML Schema type it derives from, taken from
 * either a list itemType or a restriction base. The constructor resolves the type's own name
 * through the owner and requires the base to be written as prefix:name using the owner's schema
 * prefix. Only the local part of the base is kept in SchemaDataType. A codeType attribute in the
 * owner's RENTEVAN namespace on the first child element replaces that value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.CodeDom;
using EldaRix.Document.XMLSchema;

namespace EldaRix.Document.XMLSchema
{
    public class TokenizationSchemaSimpleTypeMapping
    {
        #region Member Varaibles
        public XName LocalType;
        public string SchemaDataType;

        public bool IsList;
        
        #endregion
        #region Constructors
        protected TokenizationSchemaSimpleTypeMapping()
        {
            this.IsList = false;
        }
        public TokenizationSchemaSimpleTypeMapping(TokenizationSchema owner, XElement definition)
        {
            this.LocalType = owner.GetFullyQualifiedDataType(definition.Attribute("name").Value);

            String dataType;
            // A list child takes precedence over a restriction. If neither child is present, the
            // restriction lookup throws a NullReferenceException.
            if (definition.Element(owner.SchemaNamespace + "list") != null)
            {
                dataType = definition.Element(owner.SchemaNamespace + "list").Attribute("itemType").Value;
                this.IsList = true;
            }
            else
            {
                dataType = definition.Element(owner.SchemaNamespace + "restriction").Attribute("base").Value;
                this.IsList = false;
            }

            // This check rejects a value with no colon, such as "string", and a value ending in a
            // colon, such as "xs:". A value like "xs:string" passes.
            if (dataType.IndexOf(':') < 0 || dataType.IndexOf(':') >= dataType.Length -1)
            {
                throw new Exception("TokenizationSchemaSimpleTypeMapping() - Base data type must have a namespace prefix.");
            }

            string[] parts = dataType.Split(':');
            // A value with two colons, such as "a:b:c", splits into three parts and is rejected
            // here.
            if (parts.Length != 2)
            {
                throw new Exception("TokenizationSchemaSimpleTypeMapping() - Base data type must have a valid namespace prefix defined.");
            }

            parts[0].Trim();
            parts[1].Trim();


            // The prefix is compared as literal text. A schema that binds a different prefix to
            // the same namespace is therefore rejected.
            if (parts[0] != owner.SchemaNamespacePrefix)
            {
                // The base data type is specified outside the default namespace
                throw new Exception("TokenizationSchemaSimpleTypeMapping() - Base data type must be one of the standard XML schema types.");
            }

            this.SchemaDataType = parts[1];

            // Is there a codeType attribute to override this?

            var codeType = definition.Elements().First().Attribute(owner.RENTEVANNameSpace + "codeType");
            if (codeType != null)
            {
                SchemaDataType = codeType.Value;
            }
            
            
            

        }
        #endregion


    }
}
