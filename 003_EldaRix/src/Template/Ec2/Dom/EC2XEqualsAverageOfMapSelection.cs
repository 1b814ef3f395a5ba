using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2XEqualsAverageOfMapSelection object in the template Dom.
	/// </summary>
	public class EC2XEqualsAverageOfMapSelection
	{
		#region "Properties"

		/// <summary>
		/// Written as a child itemToAverage element; a null reference writes no element.
		/// </summary>
		[XmlElement("itemToAverage")]
		// structure child of type itemToAverage
		public EC2ItemToAverage ItemToAverage;

		#endregion // Properties
		}
}
