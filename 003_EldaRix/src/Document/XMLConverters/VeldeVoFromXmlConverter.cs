using System;
using System.Linq;
using System.IO;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.XPath;
using EldaRix.Document.XMLSchema;
using EldaRix.Document;

namespace EldaRix.Document.XMLConverters
{
    /// <summary>
    /// Converts xml document to RENTEVAN Inf according to schema
    /// </summary>
    public class VeldeVoFromXmlConverter : XmlToTargetTextConverter
    {
        /// <summary>
        /// Constructor takes xml, outputfilename and schema file as constructor arg
        /// </summary>
        /// <param name="xml">xml file in memory format</param>
        /// <param name="outputfilename">filename of output file</param>
        /// <param name="schemacontent">content of schema file</param>
        public VeldeVoFromXmlConverter(XDocument xml, string outputfilename, string schemacontent)
            : base(xml)
        {
            SchemaText = schemacontent;
            TargetUri = new Uri(Path.GetFullPath(outputfilename));
        }

        protected override XmlConverterSourceNodeType getserializationtype(XElement element, TokenizationSchemaElement schema)
        {
            XmlConverterSourceNodeType serializtype = XmlConverterSourceNodeType.Unspecified;
            if (schema.SourceType != XmlConverterSourceNodeType.Unspecified)
            {
                //if the schema defines the source type then we follow its direction w/o inference
                serializtype = schema.SourceType;
            }
            else
            {
                XAttribute referenceattr = element.Attribute(schema.NameForReferenceAttribute);
                if (referenceattr != null)
                {
                    serializtype = XmlConverterSourceNodeType.StartReferencedBlock;
                }
                else if (element.Attributes().Count() == 0 && schema.DataType != null)
                {
                    serializtype = XmlConverterSourceNodeType.NamedAttribute;
                }
                else
                {
                    serializtype = XmlConverterSourceNodeType.StartNamedBlock;
                }
            }
            return serializtype;
        }

        protected override string getnodelabel(XmlConverterSourceNodeType outputtype, XElement element, TokenizationSchemaElement schema)
        {
            string content = null;
            switch (outputtype)
            {
                case XmlConverterSourceNodeType.StartNamedBlock:
                    content = StringUtility.XmlNameToNaturalName(schema.DeserializedName).ToUpper();
                    break;
                case XmlConverterSourceNodeType.StartReferencedBlock:
                    content = element.Attribute(schema.NameForReferenceAttribute).Value.ToString();
                    break;
                case XmlConverterSourceNodeType.NamedAttribute:
                    content = StringUtility.XmlNameToNaturalName(schema.DeserializedName);
                    break;
                case XmlConverterSourceNodeType.EndNamedBlock:
                    //no action req'd
                    break;
            }
            return content;
        }

        protected override string convertxmlname(string xmlname)
        {
            return StringUtility.XmlNameToNaturalName(xmlname);
        }

        protected override void writestartelement(string label)
        {
            m_textwriter.Write(string.Format("[{0}]\n", label));
        }

        protected override void writeendelement(string label)
        {
            m_textwriter.Write(string.Format("[end {0}]\n", label));
        }

        protected override void writenamedattribute(string label, string value)
        {
            m_textwriter.Write(string.Format("{0} = {1}\n", label, value));
        }

        protected override void writeattributelist(string[] items)
        {
            for(int i = 0; i < items.Length; i++) 
            {
                m_textwriter.Write(items[i]);
                if (i < items.Length - 1)
                {
                    m_textwriter.Write(", ");
                }
            }
            //end the line
            m_textwriter.Write('\n');
        }

        protected override void writedocumentcomment()
        {
            writelinecomment(0, "=================================================================================");
            if (m_targeturi != null)
            {
                writelinecomment(0, Path.GetFileName(m_targeturi.LocalPath));
                writelinecomment(0, "");
            }
            writelinecomment(0, "");
            writelinecomment(0, string.Format("MCL.Net converted from XML on {0}", DateTime.Now.ToString()));
            writelinecomment(0, "Do not edit manually");
            writelinecomment(0, "=================================================================================");
            newline();
        }

        protected override void writelinecomment(int tab, string comment)
        {
            string tabstring = "";
            tabstring = tabstring.PadLeft(tab, '\t');
            m_textwriter.Write(string.Format("{0}# {1}\n", tabstring, comment));
        }

        protected override void writeblockcomment(int tab, string comment)
        {
            string tabstring = "";
            tabstring = tabstring.PadLeft(tab, '\t');
            string[] lines = comment.Split('\n');
            foreach (string line in lines)
            {
                m_textwriter.Write(string.Format("{0}# {1}\n", tabstring, line));
            }
        }
    }
}
