using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2XEqualsMaximumOfMapSelection object in the template Dom.
	/// </summary>
	public class EC2XEqualsMaximumOfMapSelection
	{
		#region "Properties"

		// no structure

		#endregion // Properties
		}
}
