/*
 * Reads a string from debug target memory, starting at a hex address and limited to MaximumLength
 * bytes, and stores it as the item's result text. A null string from the target counts as a failed
 * read and aborts the test.
 */
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugReadASCII")]
    public class DebugReadASCIIAction : TestScriptAction
    {
        /// <summary>
        /// IncludeZeros starts as false, and the serializer overwrites it only when the inczeros
        /// attribute is present in the script.
        /// </summary>
        public DebugReadASCIIAction()
        {
            IncludeZeros = false;
        }

        [XmlAttribute("address")]
        public string Address { get; set; }

        [XmlAttribute("maxbytes")]
        public int MaximumLength { get; set; }

        [XmlAttribute("inczeros")]
        public bool IncludeZeros { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            string s = target.ReadASCII(readhex(Address), MaximumLength, IncludeZeros);
            if (s == null)
            {
                throw new TestAbortException("Failed to read data from debug target.");
            }

            item.OnInitialization = context == TestScriptActionContext.Init;
            item.ActualResultText = s;
        }
    }
}
