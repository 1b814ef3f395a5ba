/*
 * Makes the test item with the given key the current one through the procedure; the key is used as
 * written, without variable expansion.
 */
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    // select test
    [XmlType("selectTest")]
    public class SelectTestAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            Context.Procedure.SelectTest(this.Key);
        }
    }
}
