using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2SetContentsOfXTo object in the template Dom.
	/// </summary>
	public class EC2SetContentsOfXTo
	{
		#region "Properties"

		[XmlIgnore]
		public double Value;

		/// <summary>
		/// The double is converted through XmlTypeUtility in both directions, so its attribute text
		/// format is set there.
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
