using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2AddToX object in the template Dom.
	/// </summary>
	public class EC2AddToX
	{
		#region "Properties"

		[XmlIgnore]
		public string	Source;

		/// <summary>
		/// Source names another value as text, unlike EC2AddValueToX, which carries a number.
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
