using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2UploadMap object in the template Dom.
	/// </summary>
	public class EC2UploadMap
	{
		#region "Properties"

		[XmlIgnore]
		public string	Source;

		/// <summary>
		/// Source is XmlIgnore, so this wrapper carries it as the source attribute.
		/// </summary>
		[XmlAttribute("source")]
		public virtual string serialized_Source 
		{ 
			get { return XmlTypeUtility.toString(Source); }
			set { Source = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
