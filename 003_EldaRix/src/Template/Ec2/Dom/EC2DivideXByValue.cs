using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2DivideXByValue object in the template Dom.
	/// </summary>
	public class EC2DivideXByValue
	{
		#region "Properties"

		[XmlIgnore]
		public double Value;

 		/// <summary>
 		/// Value is kept exactly as converted from the attribute; this class applies no range check
 		/// of its own.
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
