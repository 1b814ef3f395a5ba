using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2XEqualsMinimumOfMapSelection object in the template Dom.
	/// </summary>
	public class EC2XEqualsMinimumOfMapSelection
	{
		#region "Properties"

		// no structure

		#endregion // Properties
		}
}
