/*
 * Converts an XML document back to VeldeVo text by handing the base converter the embedded EC2
 * schema and an output file.
 */
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.XPath;
using EldaRix.Document.XMLSchema;
using EldaRix.Document;

namespace EldaRix.Document.XMLConverters
{
    public class EC2FromXmlConverter : VeldeVoFromXmlConverter
    {
        /// <summary>
        /// The base class turns outputfilename into a full-path URI, so a relative name resolves
        /// against the current directory.
        /// </summary>
        public EC2FromXmlConverter(XDocument xml, string outputfilename)
            : base(xml, outputfilename, Properties.Resources.EldaRix_Schemas_EC2)
        {

        }
    }
}
