using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Adds a group of test items while the script runs (or finds the one already there), and makes
	/// it the group that receives the items added by newTest.
	/// </summary>
	[XmlType("newGroup")]
	public class NewGroupAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("title")]
		public string varTitle { get; set; }

		public string Title
		{
			get { return GetString(varTitle); }
		}

		[XmlAttribute("after")]
		public string varInsertAfter { get; set; }

		public string InsertAfter
		{
			get { return GetString(varInsertAfter); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (!StringUtility.HasContent(Key))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid key for the group.");
			}

			TestGroup group = Context.Procedure.NewGroup(Key, Title, InsertAfter, true);
			Context.InsertGroup = group;
			Context.Procedure.NotifyNewGroup(group);
		}

		#endregion
	}

	/// <summary>
	/// Adds a test item while the script runs and selects it, so the actions that follow report
	/// into it. The item goes into the named group, else the group of the last newGroup.
	/// </summary>
	[XmlType("newTest")]
	public class NewTestAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("group")]
		public string varGroup { get; set; }

		public string Group
		{
			get { return GetString(varGroup); }
		}

		[XmlAttribute("title")]
		public string varTitle { get; set; }

		public string Title
		{
			get { return GetString(varTitle); }
		}

		[XmlAttribute("expected")]
		public string varExpected { get; set; }

		public string Expected
		{
			get { return GetString(varExpected); }
		}

		[XmlAttribute("after")]
		public string varInsertAfter { get; set; }

		public string InsertAfter
		{
			get { return GetString(varInsertAfter); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (!StringUtility.HasContent(Key))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid key for the test.");
			}

			string group = Group;
			if (!StringUtility.HasContent(group) && Context.InsertGroup != null)
			{
				group = Context.InsertGroup.Key;
			}

			TestItem item = Context.Procedure.NewItem(group, Key, Title, Expected, InsertAfter);
			if (item == null)
			{
				throw new TestScriptActionException(this, Context, string.Format("No group to add test {0} to.", Key));
			}
		}

		#endregion
	}

	/// <summary>
	/// Sets the expected result text of a test item, by default the current one.
	/// </summary>
	[XmlType("setExpectedResult")]
	public class SetExpectedResultAction : TestScriptAction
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

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (StringUtility.HasContent(Key))
			{
				Context.Procedure.SetTestExpectedResult(Key, Value);
			}
			else
			{
				SetExpectedText(Value);
			}
		}

		#endregion
	}
}
