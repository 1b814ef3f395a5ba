using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    // Abort on Failure (test)
    [XmlType("abortOnFailure")]
    public class AbortOnFailureAction : TestScriptAction
    {
        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            // Only an explicit Fail status stops the script; any other status lets it carry on.
            if (item.Status == TestFunctionStatus.Fail)
            {
                throw new EldaRix.Test.TestScriptActionException(this, item, Message);
            }
        }
    }
}
