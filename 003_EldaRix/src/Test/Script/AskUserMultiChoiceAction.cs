/*
 * Asks the user for several choices through a delegate on the procedure, then stores every
 * selector's result as script variables. PostRead links the loaded Config and its selectors back
 * to this action before any run.
 */
using System.Linq;
using System.Xml.Serialization;

namespace EldaRix.Test.Script {
	[XmlType("askUserMultiChoice")]
	public class AskUserMultiChoiceAction : TestScriptAction {
		[XmlElement("Config")]
		public MultiSelectorDialogSettings Config;

		/// <summary>
		/// Stores the chosen item, found by its index in Choices, under SelKey and the typed text
		/// under TextKey.
		/// </summary>
		private void storeVars(MultiSelectorDialogSelection sel) {
            Context.SetValue(sel.SelKey, sel.Choices.ElementAt(sel.Selected));
			Context.SetValue(sel.TextKey, sel.EntryText);
		}

		public override void Execute(TestContext context) {
			base.Execute(context);
			if (Context.Procedure.GetMultiSelectionFromUser == null)
				throw new TestScriptActionException(this, Context, "Internal error, delegate not setup for this action.");
			if (!Context.Procedure.GetMultiSelectionFromUser(Config))
				throw new TestScriptActionException(this, Context, "Cannot continue with no user selection.");
			foreach(MultiSelectorDialogSelection sel in Config.Selectors) {
				storeVars(sel);
			}
		}

		public override void PostRead(TestScript script) {
			base.PostRead(script);
			Config.ScriptAction = this;
			foreach(MultiSelectorDialogSelection sel in Config.Selectors) {
				sel.Parent = Config;
			}
		}

	}
}
