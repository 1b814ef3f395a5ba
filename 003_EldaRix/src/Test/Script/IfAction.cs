/*
 * Branches a script on a boolean attribute by running one of two nested action blocks, and passes
 * the script on to both blocks after loading.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Executes the True block when the value is true (true, True or 1), otherwise the False
	/// block.
	/// </summary>
	[XmlType("if")]
	public class IfAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("value")]
		public string varValue { get; set; }

		public bool Value
		{
			get { return GetBool(varValue); }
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

			// Value is expanded and parsed on each run, so a variable set earlier in the run
			// decides the branch; an empty value counts as false, and a missing block does
			// nothing.
			if (Value)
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
