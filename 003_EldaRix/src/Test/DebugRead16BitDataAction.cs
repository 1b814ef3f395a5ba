/*
 * Reads a 16-bit word from a hex address on the debug target and stores it on the item both as a
 * number and as text. A failed read or an unknown device aborts the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugRead16BitData")]
    public class DebugRead16BitDataAction : TestScriptAction
    {
        [XmlAttribute("address")]
        public string Address { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            ushort data;
            if (!target.Read16BitData(readhex(Address), out data))
            {
                throw new TestAbortException("Failed to read data from debug target.");
            }

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualDecimalValue = data;
            // Format is inherited from the action. Hexadecimal pads to four digits with an h
            // suffix, so 0x00FF gives "00FFh". Every other format gives plain decimal, "255".
            switch (Format)
            {
                case TestResultFormat.Hexadecimal:
                    item.ActualResultText = string.Format("{0:X04}h", data);
                    break;
                default:
                    item.ActualResultText = data.ToString();
                    break;
            }
        }
    }
}
