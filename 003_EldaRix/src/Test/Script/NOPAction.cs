using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Performs no operation action. Do nothing.
	/// </summary>
	[XmlType("nop")]
	public class NOPAction : TestScriptAction
	{
		#region Overrides

		/// <summary>
		/// Only the base step runs, so scripts can hold a placeholder action.
		/// </summary>
		public override void Execute(TestContext context)
		{
			base.Execute(context);
		}

		#endregion
	}
}
