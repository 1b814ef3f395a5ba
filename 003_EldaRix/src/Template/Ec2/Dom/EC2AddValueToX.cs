using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2AddValueToX object in the template Dom.
	/// </summary>
	public class EC2AddValueToX
	{
		#region "Properties"

		[XmlIgnore]
		public double Value;

		/// <summary>
		/// Value is XmlIgnore, so this wrapper is the only path into and out of the XML.
		/// </summary>
		[XmlAttribute("value")]
		public virtual string serialized_Value 
		{ 
			get { return XmlTypeUtility.toDoubleString(Value); }
			set { Value = XmlTypeUtility.fromDoubleString(value); }
		}
		#endregion // Properties
	}
}
