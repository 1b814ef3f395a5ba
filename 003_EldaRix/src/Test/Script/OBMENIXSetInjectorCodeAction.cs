/*
 * Reads an injector code held across two ECU tables, whose text together should form four capital
 * letters, and asks the user to confirm or enter a code. A code that differs is split in two,
 * written to the tables with protected data unlocked, and then read back from the ECU to verify
 * it.
 */
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using System.Linq;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    [XmlType("obmenixSetInjectorCode")]
    public class OBMENIXSetInjectorCodeAction : TestScriptAction
    {
        [XmlAttribute("message")]
        public string varMessage { set; get; }
        public string Message { get { return GetString(varMessage); } }


        [XmlAttribute("skipifset")]
        public string varSkipIfSet{ set; get; }
        public bool SkipIfSet { get { return GetBool(varSkipIfSet); } }

        protected bool goodinjectorcode(string code)
        {
            // A code is valid only when it is exactly four ASCII letters A to Z. For example,
            // "ABCD" passes, while "abcd" and "AB1D" fail.
            if (code == null || code == "")
                return false;
            if (code.Length != 4)
                return false;
            for (int i = 0; i < 4; i++)
                if (code[i] < 'A' || code[i] > 'Z')
                    return false;

            return true;
        }
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = getdevicekeyasECU();
            if (ecu == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            ECUTable tabMatchCoeffEmb = getecutable(ecu, "1D_INJMATCHCOEFFEMBC");
            ECUTable tabMatchCoeffEmbM = getecutable(ecu, "1D_INJMATCHCOEFF_EMB_M");

            Context.Procedure.LoadTable(ecu, tabMatchCoeffEmb);
            Context.Procedure.LoadTable(ecu, tabMatchCoeffEmbM);

            // The combined text of the two tables, for example "AB" + "CD", is checked as one
            // code.
            string existing = (tabMatchCoeffEmb.Text + tabMatchCoeffEmbM.Text);

            bool existinggood = goodinjectorcode(existing);
            // An invalid stored code becomes null, so the prompt gets no default and any entered
            // code counts as a change.
            if (!existinggood)
                existing = null;

            if (existinggood && SkipIfSet)
            {
                // With skipifset set, a valid stored code passes without asking the user.
                SetResult(TestFunctionStatus.Pass, existing);
                return;
            }

            string injectorcode = Context.Procedure.GetStringFromUser.Invoke(Message, existing, 4, 4, "[A-Z]{4}");
            // A null return means the user cancelled the prompt.
            if (injectorcode == null)
                throw new TestScriptActionException(this, Context, "User cancelled injector code entry. Cannot continue.");

            if (!goodinjectorcode(injectorcode))
                throw new TestScriptActionException(this, Context, "The injector code failed validation (internal error).");

            // Entering the code already stored skips all writes but still passes.
            if (existing != injectorcode)
            {
                ecu.System.UnlockProtectedData();

                bool didmod;
                // The first two letters go to the first table and the last two to the second. The
                // didmod flag is not used.
                tabMatchCoeffEmb.SetValue(injectorcode.Substring(0, 2), EldaRix.Data.DataStringFormat.Default, out didmod);
                tabMatchCoeffEmbM.SetValue(injectorcode.Substring(2, 2), EldaRix.Data.DataStringFormat.Default, out didmod);

                Context.Procedure.SendTable(ecu, tabMatchCoeffEmb);
                Context.Procedure.SendTable(ecu, tabMatchCoeffEmbM);

                ecu.System.LockProtectedData();

                tabMatchCoeffEmb.SetRawCell(0); // force a re-get even though we typed the same.
                tabMatchCoeffEmbM.SetRawCell(0);

                Context.Procedure.LoadTable(ecu, tabMatchCoeffEmb);
                Context.Procedure.LoadTable(ecu, tabMatchCoeffEmbM);

                // Reading the code back from the ECU confirms the write; any mismatch fails with
                // both codes shown.
                existing = (tabMatchCoeffEmb.Text + tabMatchCoeffEmbM.Text);
                if (existing != injectorcode)
                    throw new TestScriptActionException(this, Context, string.Format("Failed to verify that the injector code was set. Attempted to set to {0}, current code from ECU is {1}.", injectorcode, existing));

            }

            SetResult(TestFunctionStatus.Pass, injectorcode);
        }
    }
}
