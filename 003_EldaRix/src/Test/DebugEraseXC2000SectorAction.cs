/*
 * Erases one XC2000 flash sector through the debug target found for the action's Device, passing
 * the flash base and sector address strings through readhex. If no such equipment is registered,
 * the test aborts; the item is left unchanged whatever the erase does.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugEraseXC2000Sector")]
    public class DebugEraseXC2000SectorAction : TestScriptAction
    {
        [XmlAttribute("flashbaseaddr")]
        public string FlashBaseAddress { get; set; }

        [XmlAttribute("sectoraddr")]
        public string SectorAddress { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            target.EraseXC2000Sector(readhex(FlashBaseAddress), readhex(SectorAddress));
        }
    }
}
