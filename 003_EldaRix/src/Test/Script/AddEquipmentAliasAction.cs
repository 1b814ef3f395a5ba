using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Gives the equipment of the dev key another key, so later actions can reach it under either.
	/// </summary>
	[XmlType("addEquipmentAlias")]
	public class AddEquipmentAliasAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("alias")]
		public string varAlias { get; set; }

		public string Alias
		{
			get { return GetString(varAlias); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			if (!StringUtility.HasContent(Alias))
			{
				throw new TestScriptActionException(this, Context, "Must supply a valid alias.");
			}

			TestEquipment equipment = getdevicekeyedtesthardware<TestEquipment>();
			if (equipment == null)
			{
				throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
			}

			// The actions look equipment up by their dev key in upper case, and aliases are
			// compared as given, so the alias is kept in upper case.
			string alias = Alias.ToUpper();
			if (!equipment.Aliases.Contains(alias))
			{
				equipment.Aliases.AddLast(alias);
			}
		}

		#endregion
	}
}
