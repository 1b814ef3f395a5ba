/*
 * Compares a context variable, named by the key attribute, with the value attribute. It runs the
 * True block on a match or the False block otherwise, and a missing block is skipped. PostRead
 * forwards the script to both nested blocks.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Executes the IfVarAction.
	/// </summary>
	[XmlType("ifVar")]
	public class IfVarAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("value")]
		public string varValue { get; set; }

		public string Value
		{
			get { return GetString(varValue); }
		}

		[XmlElement("True")]
		public TestScriptActionCollection TrueBlock { get; set; }

		[XmlElement("False")]
		public TestScriptActionCollection FalseBlock { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// This is ordinal string equality, so case and surrounding spaces must match exactly
			// for the True branch.
			if (Context.GetValue(Key) == Value)
			{
				if (TrueBlock != null)
				{
					TrueBlock.Execute(context);
				}
			}
			else
			{
				if (FalseBlock != null)
				{
					FalseBlock.Execute(context);
				}
			}
		}

		public override void PostRead(TestScript script)
		{
			base.PostRead(script);

			if (TrueBlock != null)
			{
				TrueBlock.PostRead(script);
			}

			if (FalseBlock != null)
			{
				FalseBlock.PostRead(script);
			}
		}

		#endregion
	}
}
