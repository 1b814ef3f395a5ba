using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2StoreXAs object in the template Dom.
	/// </summary>
	public class EC2StoreXAs
	{
		#region "Properties"

		[XmlIgnore]
		public string Target;
		/// <summary>
		/// XmlSerializer sees only this wrapper, since Target itself is marked XmlIgnore.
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
