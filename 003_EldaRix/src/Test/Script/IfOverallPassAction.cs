/*
 * Runs one of two optional nested action blocks, chosen by whether the procedure's overall status
 * is Pass when this action executes. PostRead forwards the script to both blocks so their nested
 * actions receive it as well.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Executes one block if the overall test status is a pass, the other otherwise.
	/// </summary>
	[XmlType("ifOverallPass")]
	public class IfOverallPassAction : TestScriptAction
	{
		#region Properties

		[XmlElement("True")]
		public TestScriptActionCollection TrueBlock { get; set; }

		[XmlElement("False")]
		public TestScriptActionCollection FalseBlock { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// Any status other than Pass, not only a failure, takes the False branch.
			if (Context.Procedure.Status == TestFunctionStatus.Pass)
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
