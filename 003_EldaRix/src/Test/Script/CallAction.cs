using System.Xml.Serialization;

using EldaRix.Collections;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Runs a function of the script in a variable context of its own. Each input of the function
	/// is set from the call's input of the same key, or else from the function's default value.
	/// </summary>
	[XmlType("call")]
	public class CallAction : TestScriptAction
	{
		#region Constructor

		public CallAction()
		{
			Inputs = new SerializableLinkedList<TestScriptParameter>();
		}

		#endregion

		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlArray("inputs")]
		[XmlArrayItem("input")]
		public SerializableLinkedList<TestScriptParameter> Inputs { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			TestScriptFunctionDef function = Script.GetFunction(Key);
			if (function == null)
			{
				throw new TestScriptActionException(this, Context, string.Format("Function {0} not found.", Key));
			}

			// The inputs are expanded in the caller's context, before the function's own context is
			// opened.
			var values = new System.Collections.Generic.Dictionary<string, string>();
			if (function.Parameters != null)
			{
				foreach (TestScriptParameter p in function.Parameters)
				{
					values[p.Key] = p.Value;
				}
			}
			foreach (TestScriptParameter p in Inputs)
			{
				values[p.Key] = GetString(p.Value);
			}

			Context.NewVariableContext();
			try
			{
				foreach (var v in values)
				{
					if (v.Value != null) Context.SetValue(v.Key, v.Value);
				}

				foreach (TestScriptAction action in function.Actions)
				{
					action.Execute(Context);
				}
			}
			finally
			{
				Context.CloseVariableContext();
			}
		}

		#endregion
	}
}
