using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    // select test
    [XmlType("selectTest")]
    public class SelectTestAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            procedure.SelectTest(this.Key);
        }
    }
}
