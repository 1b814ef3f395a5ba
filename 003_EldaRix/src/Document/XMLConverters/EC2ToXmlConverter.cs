using System;
using System.Xml.XPath;
using EldaRix.Document;
using System.Xml.Schema;
using EldaRix.Document.XMLSchema;

namespace EldaRix.Document.XMLConverters
{
    /// <summary>
    /// Converter for turning VeldeVo to xml
    /// </summary>
    public class EC2ToXmlConverter : VeldeVoToXmlConverter
    {
        /// <summary>
        /// Create converter with filenames
        /// </summary>
        /// <param name="filename">filename of VeldeVo file to convert</param>
        /// <param name="xmlfilename">filename of output file</param>
        public EC2ToXmlConverter(string filename, string xmlfilename) 
            : base(filename, xmlfilename, Properties.Resources.EldaRix_Schemas_EC2)
        {
            // Hooks this converter's value rules into the schema so attribute values are
            // normalised on the way to XML.
            m_schema.ConvertAttributeToXml = ConvertAttributeToXml;
        }

        /// <summary>
        /// Create Converter with out put specified by user programs
        /// </summary>
        /// <param name="filename">filename of VeldeVo file to convert</param>
        public EC2ToXmlConverter(string filename)
            : base(filename, Properties.Resources.EldaRix_Schemas_EC2)
        {
            // Same hook as the other constructor; without it values pass through unchanged.
            m_schema.ConvertAttributeToXml = ConvertAttributeToXml;
        }


        /// <summary>
        /// ConvertAttributeToXml
        /// <remarks>makes some modifications for special datatypes</remarks>
        /// </summary>
        /// <param name="input">input expression</param>
        /// <param name="datatype">datatype</param>
        /// <param name="schemadefinedtype">indicates if type was defined in schema as opposed to in text</param>
        /// <returns>converted output</returns>
        public string ConvertAttributeToXml(string input, string datatype, bool schemadefinedtype)
        {
            // Empty or null input, or an unknown datatype, is returned as given, so nothing below
            // sees null.
            if (input == "" || input == null || datatype == "" || datatype == null) { return input; }
            string returnvalue = input;
            if (schemadefinedtype)
            {
                switch (datatype)
                {
                    case "hexBinary":
                        // Odd-length hex gets a leading zero so digits pair into bytes, e.g. "ABC"
                        // becomes "0ABC"; even length is left alone.
                        if (returnvalue.Length % 2 == 1) { returnvalue = string.Format("0{0}", returnvalue); }
                        break;
                    case "boolean":
                        // Lower case so values such as "True" or "FALSE" match the XML boolean
                        // literals.
                        returnvalue = returnvalue.ToLower();
                        break;
                }
            }
            else
            {
                switch (datatype)
                {
                    // This type is defined in the text rather than the schema, so it is only
                    // matched in this branch.
                    case "ec2IdTag":
                        returnvalue = returnvalue.ToUpper();
                        break;
                }
            }
            return returnvalue;
        }
    }
}
