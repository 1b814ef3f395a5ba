/*
 * Reads a 32-bit value from the debug target at a hex address. The number goes into
 * ActualDecimalValue and a formatted string into ActualResultText. A missing device or a failed
 * read throws TestAbortException.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugRead32BitData")]
    public class DebugRead32BitDataAction : TestScriptAction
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

            uint data;
            if (!target.Read32BitData(readhex(Address), out data))
            {
                throw new TestAbortException("Failed to read data from debug target.");
            }

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualDecimalValue = data;
            // In Hexadecimal format the value is padded to eight digits plus "h", so 0x1234
            // becomes "00001234h". Any other format writes the decimal form "4660".
            switch (Format)
            {
                case TestResultFormat.Hexadecimal:
                    item.ActualResultText = string.Format("{0:X08}h", data);
                    break;
                default:
                    item.ActualResultText = data.ToString();
                    break;
            }
        }
    }
}
