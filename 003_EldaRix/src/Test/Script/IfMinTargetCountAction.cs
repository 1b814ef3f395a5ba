/*
 * Branches a script on how many targets the procedure has. When NumberOfTargets is at least
 * MinTargets the True block runs, otherwise the False block runs, and a missing block is skipped.
 * For example, min="2" runs True with two targets and False with one.
 */
using System.Xml.Serialization;

using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("ifMinTargetCount")]
    public class IfMinTargetCountAction : TestScriptAction
    {
        [XmlAttribute("min")]
        public int MinTargets { get; set; }

        [XmlElement("True")]
        public TestScriptActionCollection TrueBlock { get; set; }

        [XmlElement("False")]
        public TestScriptActionCollection FalseBlock { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.NumberOfTargets >= MinTargets)
            {
                if (TrueBlock != null) TrueBlock.Execute(context);
            }
            else
            {
                if (FalseBlock != null) FalseBlock.Execute(context);
            }
        }

        public override void PostRead(TestScript script)
        {
            // PostRead is forwarded to both nested blocks, so their actions receive the loaded
            // script just as top-level actions do.
            base.PostRead(script);
            if (TrueBlock != null) TrueBlock.PostRead(script);
            if (FalseBlock != null) FalseBlock.PostRead(script);
        }
    }
}
