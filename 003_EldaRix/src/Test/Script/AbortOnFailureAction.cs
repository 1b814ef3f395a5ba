/*
 * Stops the script when the current test item has failed, by throwing TestScriptActionException
 * with the script's message.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    // Abort on Failure (test)
    [XmlType("abortOnFailure")]
    public class AbortOnFailureAction : TestScriptAction
    {
        [XmlAttribute("message")]
        public string Message { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // Only Fail stops the run; any other status lets the script go on.
            if (Context.Item.Status == TestFunctionStatus.Fail)
            {
                throw new TestScriptActionException(this, Context, Message);
            }
        }
    }
}
