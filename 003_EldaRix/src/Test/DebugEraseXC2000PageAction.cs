/*
 * Erases one page of XC2000 flash through the debug target equipment bound to the action's Device.
 * Both addresses are hexadecimal strings from the script, converted with readhex. An unknown
 * device aborts the test, and nothing is written to the item.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugEraseXC2000Page")]
    public class DebugEraseXC2000PageAction : TestScriptAction
    {
        [XmlAttribute("flashbaseaddr")]
        public string FlashBaseAddress { get; set; }

        [XmlAttribute("pageaddr")]
        public string PageAddress { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            target.EraseXC2000Page(readhex(FlashBaseAddress), readhex(PageAddress));
        }
    }
}
