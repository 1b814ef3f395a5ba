using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Executes the actions a given number of times.
	/// </summary>
	[XmlType("loop")]
	public class LoopAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("count")]
		public string varCount { get; set; }

		public int Count
		{
			get { return GetDec32(varCount); }
		}

		[XmlElement("Do")]
		public TestScriptActionCollection Actions { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (Actions == null) return;

			// The count is read once, so actions that change its variable do not change the number
			// of passes.
			int count = Count;
			for (int i = 0; i < count; i++)
			{
				Actions.Execute(Context);
			}
		}

		public override void PostRead(TestScript script)
		{
			base.PostRead(script);

			if (Actions != null)
			{
				Actions.PostRead(script);
			}
		}

		#endregion
	}
}
