using System;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that sends an erase-code command.
    /// </summary>
    [XmlType("eraseCode")]
    public class EraseCodeAction : TestScriptAction
    {
        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem s = getdevicekeyasECU();

            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            
            // now we erase the code segment using diagnostic tricks
            Context.Procedure.EraseCode(s);
            SetAsDone();
        }

        #endregion
    }
}
