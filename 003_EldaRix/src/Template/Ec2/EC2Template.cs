/*
 * Bridges EC2 files and the shared foreign-template machinery. Reading builds an EC2-to-XML
 * converter for the source file and passes it, with the embedded EC2 schema, to the inherited
 * doread. Writing sends the held m_xmldom through an XML-to-EC2 converter into the target file.
 */
using System;
using System.Xml.Linq;
using System.Xml.Schema;
using EldaRix.Document;
using EldaRix.Document.XMLConverters;
using EldaRix.Properties;
using EldaRix.Template;

namespace EldaRix.Template.Ec2
{
	public class EC2Template : ForeignTemplate
    {
        /// <summary>
		/// Read
		/// </summary>
        /// <param name="filename">string</param>
		public override bool Read(string filename)
		{
			// The single-argument overload forwards with a null XML file name.
			return Read(filename, null);
		}

		/// <summary>
		/// Read
		/// </summary>
        /// <param name="filename">string</param>
		/// <param name="xmlfilename">string</param>
		public override bool Read(string filename, string xmlfilename)
		{
			// The schema comes from the resource Resources.EldaRix_Schemas_EC2 and is handed to
			// doread together with both file names.
			return doread(new EC2ToXmlConverter(filename), Resources.EldaRix_Schemas_EC2, filename, xmlfilename);
		}

        /// <summary>
		/// ToDeviceTemplateXmlDocument
		/// </summary>
        /// <param name="xmloutputfile">string</param>
        /// <returns>XDocument</returns>
		public override XDocument ToDeviceTemplateXmlDocument(string xmloutputfile)
		{
			return null;
		}
		
		/// <summary>
		/// Write
		/// </summary>
        /// <param name="filename">string</param>
		public override bool Write(string filename)
		{
			// The method returns false without creating a converter when there is no DOM, or when
			// the filename is null or empty.
			if (m_xmldom == null || filename == null || filename == "")
			{
				return false;
			}
			EC2FromXmlConverter x = new EC2FromXmlConverter(m_xmldom, filename);
			// The converter's Convert result is returned directly as this method's success flag.
			return x.Convert();
		}
	}
}
