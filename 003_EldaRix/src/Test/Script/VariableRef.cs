/*
 * Names one script variable by key and resolves it through the owning action.
 */
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Test.Script {
	[XmlRoot ("varRef")]
	public class VariableRef {

		/// <summary>
		/// This property is not serialized, so it stays null until an owner's PostRead sets it, and
		/// Key needs it set.
		/// </summary>
		[XmlIgnore]
		public TestScriptAction Parent { get; set; }
		[XmlAttribute("key")]
		public string varKey { get; set; }
		public string Key {
			get { return Parent.GetString(varKey); }
		}

	}
}
