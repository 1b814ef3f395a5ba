using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    /// <summary>
    /// Script branch that runs the True block when at least MinTargets targets are present,
    /// otherwise the False block.
    /// </summary>
    [XmlType("ifMinTargetCount")]
    public class IfMinTargetCountAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public int MinTargets { get; set; }

        [XmlElement("True")]
        public TestScriptActionCollection TrueBlock { get; set; }

        [XmlElement("False")]
        public TestScriptActionCollection FalseBlock { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // The comparison is inclusive: with min 2, exactly 2 targets takes the True branch.
            if (procedure.NumberOfTargets >= MinTargets)
            {
                // A missing block is skipped, so an absent branch does nothing.
                if (TrueBlock != null) TrueBlock.Execute(procedure, item, context);
            }
            else
            {
                if (FalseBlock != null) FalseBlock.Execute(procedure, item, context);
            }
        }
    }
}
