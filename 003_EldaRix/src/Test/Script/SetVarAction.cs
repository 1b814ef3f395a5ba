using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Sets a variable in the current variable context.
	/// </summary>
	[XmlType("setVar")]
	public class SetVarAction : TestScriptAction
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

			if (!StringUtility.HasContent(Key))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid key for variable.");
			}

			Context.SetValue(Key, Value);
		}

		#endregion
	}

	/// <summary>
	/// Stores the result text of the current test item in a variable.
	/// </summary>
	[XmlType("setVarFromResult")]
	public class SetVarFromResultAction : TestScriptAction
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
				throw new TestScriptActionException(this, Context, "No current test to take the result from.");
			}

			Context.SetValue(Key, Context.Item.ActualResultText ?? string.Empty);
		}

		#endregion
	}

	/// <summary>
	/// Stores "True" in a variable when the current test item has passed, otherwise "False", so
	/// later if or ifVar actions can branch on it.
	/// </summary>
	[XmlType("setVarPassStatus")]
	public class SetVarPassStatusAction : TestScriptAction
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
				throw new TestScriptActionException(this, Context, "No current test to take the status from.");
			}

			Context.SetValue(Key, (Context.Item.Status == TestFunctionStatus.Pass).ToString());
		}

		#endregion
	}
}
