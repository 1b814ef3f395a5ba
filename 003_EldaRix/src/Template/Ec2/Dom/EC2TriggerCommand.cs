/*
 * Describes one trigger command: a state index, a command type, three unsigned 64-bit codes and a
 * command string. Type is serialized directly as an enum attribute. The other values sit in
 * XmlIgnore fields and reach the XML through string wrappers.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Template.Ec2.Dom
{
	/// <summary>
	/// Represents a EC2TriggerCommand object in the template Dom.
	/// </summary>
	public class EC2TriggerCommand
	{
		#region "Properties"

		[XmlIgnore]
		public int StateIndex;
		/// <summary>
		/// Unlike the other members, Type has no string wrapper, so the XmlSerializer writes the
		/// enum member name itself as the attribute value.
		/// </summary>
		[XmlAttribute("type")]
		public EC2TriggerCommandType Type;
		[XmlIgnore]
		public ulong InitialCode;
		[XmlIgnore]
		public ulong ProceedCode;
		[XmlIgnore]
		public string CommandString;
		[XmlIgnore]
		public ulong ConfirmCode;

		[XmlAttribute("stateIndex")]
		public virtual string serialized_StateIndex 
		{ 
			get { return XmlTypeUtility.toIntString(StateIndex); }
			set { StateIndex = XmlTypeUtility.fromIntString(value); }
		}
		/// <summary>
		/// The three code attributes use the hex-binary converters, not the int ones used for
		/// stateIndex.
		/// </summary>
		[XmlAttribute("initialCode")]
		public virtual string serialized_InitialCode 
		{ 
			get { return XmlTypeUtility.toHexBinaryString(InitialCode); }
			set { InitialCode = XmlTypeUtility.fromHexBinaryString(value); }
		}
		[XmlAttribute("proceedCode")]
		public virtual string serialized_ProceedCode 
		{ 
			get { return XmlTypeUtility.toHexBinaryString(ProceedCode); }
			set { ProceedCode = XmlTypeUtility.fromHexBinaryString(value); }
		}
		[XmlAttribute("commandString")]
		public virtual string serialized_CommandString
		{
			get { return XmlTypeUtility.toString(CommandString); }
			set { CommandString = XmlTypeUtility.fromString(value); }
		}
		[XmlAttribute("confirmCode")]
		public virtual string  serialized_ConfirmCode 
		{ 
			get { return XmlTypeUtility.toHexBinaryString(ConfirmCode); }
			set { ConfirmCode = XmlTypeUtility.fromHexBinaryString(value); }
		}
		#endregion // Properties
	}
}
