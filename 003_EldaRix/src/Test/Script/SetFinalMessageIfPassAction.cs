namespace EldaRix.Test.Script
{
    /// <summary>
    /// Set a message to be displayed at the end of the test if it passes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("setFinalMessageIfPass")]
    public class SetFinalMessageIfPassAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }

        public string Message { get { return GetString(varMessage); } }

        [System.Xml.Serialization.XmlAttribute("flash")]
        public string varFlash { get; set; }

        public bool Flash { get { return GetBool(varFlash); } }

        /// <summary>
        /// Only records the message and flash setting on the procedure; showing them is left to the
        /// end of a passing test.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            Context.Procedure.FinalPassMessage = Message;
            Context.Procedure.FinalPassMessageFlash = Flash;
        }
    }
}
