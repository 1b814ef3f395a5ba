using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2MultiplyXBy object in the template Dom.
	/// </summary>
	public class EC2MultiplyXBy
	{
		#region "Properties"

		[XmlIgnore]
		public string Target;
		/// <summary>
		/// Target holds a name as text, not a number like the Value-based arithmetic commands.
		/// </summary>
		[XmlAttribute("target")]
		public virtual string serialized_Target
		{
			get { return XmlTypeUtility.toString(Target); }
			set { Target = XmlTypeUtility.fromString(value); }
		}
		#endregion // Properties
	}
}
