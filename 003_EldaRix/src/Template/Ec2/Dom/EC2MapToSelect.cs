using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2MapToSelect object in the template Dom.
	/// </summary>
	public class EC2MapToSelect
	{
		#region "Properties"

		[XmlIgnore]
		public string	Value;

		/// <summary>
		/// Value is XmlIgnore, so this wrapper carries it as the value attribute.
		/// </summary>
		[XmlAttribute("value")]
		public virtual string serialized_Value 
		{ 
			get { return XmlTypeUtility.toString(Value); }
			set { Value = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
