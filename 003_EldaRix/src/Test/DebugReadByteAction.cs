/*
 * Reads one byte from the debug target at a hex address and records it on the item as a number and
 * as text. An unknown device or a failed read aborts the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugReadByte")]
    public class DebugReadByteAction : TestScriptAction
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

            byte data;
            if (!target.ReadByte(readhex(Address), out data))
            {
                throw new TestAbortException("Failed to read data from debug target.");
            }

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualDecimalValue = data;
            // Hexadecimal format gives two padded digits followed by "h", so 10 becomes "0Ah".
            // Every other format writes plain decimal, "10".
            switch (Format)
            {
                case TestResultFormat.Hexadecimal:
                    item.ActualResultText = string.Format("{0:X02}h", data);
                    break;
                default:
                    item.ActualResultText = data.ToString();
                    break;
            }
        }
    }
}
