/*
 * Writes the procedure's overall status, as its enum name text, into the context variable named by
 * the key, which must have content.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	[XmlType("setVarOverallTestStatus")]
	public class SetVarOverallTestStatusAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (!StringUtility.HasContent(Key))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid key for variable.");
			}

			// Unlike setVarFromCurrentUTC, no current test item is required.
			Context.SetValue(Key, Context.Procedure.Status.ToString());
		}

		#endregion
	}
}
