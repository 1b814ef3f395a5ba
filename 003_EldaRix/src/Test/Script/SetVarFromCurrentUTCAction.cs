/*
 * Stores the current UTC time in a context variable as yyyy-MM-dd HH:mm:ss.fff, the exact form
 * OffsetDateTimeVarAction parses. It fails with an action error when no key is given or no test
 * item is current, even though the item itself is not used.
 */
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	[XmlType("setVarFromCurrentUTC")]
	public class SetVarFromCurrentUTCAction : TestScriptAction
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

			if (Context.Item == null)
			{
				throw new TestScriptActionException(this, Context, "No current test to set variable from.");
			}

			Context.SetValue(Key, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"));
		}

		#endregion
	}
}
