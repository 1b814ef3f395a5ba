/*
 * Runs the first case whose value attribute equals the switch value, or the default block if none
 * matches. Cases are tried in list order and at most one block runs. Each case is an action
 * collection, so it is executed and post-read directly.
 */
using EldaRix.Collections;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	public class SwitchActionCase : TestScriptActionCollection
	{
		#region Properties

		[XmlAttribute("value")]
		public string Value { get; set; }

		#endregion
	}

	/// <summary>
	/// Executes the case matching the value, or the default block.
	/// </summary>
	[XmlType("switch")]
	public class SwitchAction : TestScriptAction
	{
		#region Constructor

		/// <summary>
		/// Creates the list up front, since the Cases setter is protected and an absent Cases
		/// element would otherwise leave it null.
		/// </summary>
		public SwitchAction()
		{
			Cases = new SerializableLinkedList<SwitchActionCase>();
		}

		#endregion

		#region Properties

		[XmlAttribute("value")]
		public string varValue { get; set; }

		public string Value
		{
			get { return GetString(varValue); }
		}

		[XmlArrayItem("Case"), XmlArray("Cases")]
		public SerializableLinkedList<SwitchActionCase> Cases { get; protected set; }

		[XmlElement("Default")]
		public TestScriptActionCollection Default { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			//
			// Test for a match.
			//

			if (Cases != null)
			{
				foreach (SwitchActionCase c in Cases)
				{
					// Case values are compared as raw attribute text, while the switch value goes
					// through GetString.
					if (Value == c.Value)
					{
						c.Execute(context);

						return;
					}
				}
			}

			//
			// Must be the default.
			// 

			if (Default != null)
			{
				Default.Execute(context);
			}
		}

		public override void PostRead(TestScript script)
		{
			base.PostRead(script);

			if (Default != null)
			{
				Default.PostRead(script);
			}

			if (Cases != null)
			{
				foreach (SwitchActionCase c in Cases)
				{
					c.PostRead(script);
				}
			}
		}

		#endregion
	}
}
