/*
 * Script step that erases one flash page on the named debug target, with the flash base and page
 * address converted by GetHexU32. An unknown device name aborts the script with an exception
 * rather than a failed result.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("debugEraseXC2000Page")]
    public class DebugEraseXC2000PageAction : TestScriptAction
    {
        [XmlAttribute("flashbaseaddr")]
        public string varFlashBaseAddress { get; set; }
        public uint FlashBaseAddress { get { return (GetHexU32(varFlashBaseAddress)); } }

        [XmlAttribute("pageaddr")]
        public string varPageAddress { get; set; }
        public uint PageAddress { get { return (GetHexU32(varPageAddress)); } }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestDebugTarget d = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (d == null) throw new TestScriptActionException(this, Context, string.Format("Debug operation on unknown target device {0}.", Device));

            // Both addresses go to the equipment unchanged.
            d.EraseXC2000Page(FlashBaseAddress, PageAddress);

            SetAsDone();
        }
    }
}
