using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2Trigger object in the template Dom.
	/// </summary>
	public class EC2Trigger
	{
		#region "Properties"

		/// <summary>
		/// Each command is written as a triggerCommand element inside a TriggerCommands wrapper
		/// element, in list order.
		/// </summary>
		[XmlArrayItem("triggerCommand")]
		// structure children, a list of TriggerCommand objects
		public SerializableLinkedList<EC2TriggerCommand> TriggerCommands;

		[XmlIgnore]
		public string	Ref;

		[XmlAttribute("ref")]
		public virtual string serialized_Ref 
		{ 
			get { return XmlTypeUtility.toString(Ref); }
			set { Ref = XmlTypeUtility.fromString(value); }
		}

		#endregion // Properties
	}
}
