using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Store the specified variable with the item currently running (if any).
	/// </summary>
	[XmlType("storeVar")]
	public class StoreVarAction : TestScriptAction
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

			// No key check here, so an empty key is passed straight to the procedure.
			Context.Procedure.StoreVariable(Key);
		}

		#endregion
	}
}
