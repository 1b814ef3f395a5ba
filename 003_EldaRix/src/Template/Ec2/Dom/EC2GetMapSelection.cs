using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2GetMapSelection object in the template Dom.
	/// </summary>
	public class EC2GetMapSelection
	{
		#region "Properties"
		/// <summary>
		/// Written as a nested mapToSelect element, not an attribute; a null reference writes no
		/// element.
		/// </summary>
		[XmlElement("mapToSelect")]
		// structure child of type mapToSelect
		public EC2MapToSelect MapToSelect;

		#endregion // Properties
	}
}
