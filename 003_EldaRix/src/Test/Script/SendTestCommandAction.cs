/*
 * Turns script attributes into one text command and sends it to the ECU under the ResourceControl
 * code. The type attribute picks a two-letter prefix, and the channel and two integer parameters
 * are appended as zero-padded decimal fields. A failed send throws unless noabort is set, and a
 * missing communication object always throws. Cleanup runs only after a send that succeeded or was
 * allowed to fail.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Data;
using System.Windows.Forms;
using EldaRix.IO;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// An action that sends a one-off instruction to a type of interface.
    /// </summary>
    [XmlType("sendTestCommand")]
    public class SendTestCommandAction : TestScriptAction
    {
        #region XML Sourced Properties

        /// <summary>
        /// Parsed into TestCommandType on every read; the six values handled in Execute select the
        /// command prefix.
        /// </summary>
        [XmlAttribute("type")]
        public string varType { get; set; }
        /// <summary>
        /// The type of test command
        /// </summary>
        public TestCommandType Type { get { return GetEnum<TestCommandType>(varType); } }

        [XmlAttribute("out")]
        public string varChannel { get; set; }
        /// <summary>
        /// The output channel to control
        /// </summary>
        public int Channel { get { return GetDec32(varChannel); } }

        [XmlAttribute("value1")]
        public string varParameter1 { get; set; }
        /// <summary>
        /// The first output parameter (denominator for duty cycle/2_phases, value for discrete_out and dwell for ignition)
        /// </summary>
        public int Parameter1 { get { return GetDec32(varParameter1); } }

        [XmlAttribute("value2")]
        public string varParameter2 { get; set; }
        /// <summary>
        /// The second output parameter (duty cycle numerator/phase delay angle)
        /// </summary>
        public int Parameter2 { get { return GetDec32(varParameter2); } }

        [XmlAttribute("noabort")]
        public string varNoAbort { get; set; }
        /// <summary>
        /// Whether to abort the test if the action failed.
        /// </summary>
        public bool NoAbort { get { return GetBool(varNoAbort); } }

        public SendTestCommandAction()
        {
            // Default is false, so a failed send aborts the test unless the script sets noabort.
            varNoAbort = "false";
        }

        #endregion

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // A failed device lookup throws before any command is built.
            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            // If the type matches none of the six cases, this empty string is logged and sent as
            // the command.
            string commandstring = "";

            switch (this.Type)
            {
                case TestCommandType.digon:
                    // Example: channel 3, value1 250 and value2 1000 give ON0300250_01000. All six
                    // cases share this layout and differ only in the prefix. The D formats pad
                    // with leading zeros but never cut wider numbers, so the field widths hold
                    // only for channels up to 99 and for non-negative parameters up to 99999.
                    commandstring = String.Format("ON{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
                case TestCommandType.digoff:
                    commandstring = String.Format("OF{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
                case TestCommandType.pwm:
                    commandstring = String.Format("OP{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
                case TestCommandType.crank:
                    commandstring = String.Format("OC{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
                case TestCommandType.analog:
                    commandstring = String.Format("OA{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
                case TestCommandType.servo:
                    commandstring = String.Format("OS{0:D02}{1:D05}_{2:D05}", this.Channel, this.Parameter1, this.Parameter2);
                    break;
            }

            WriteLine(String.Format("sendTestCommand: Device={0}, Code=0x{1:X04}, String={2}", 
                this.Device, SystemCode.ResourceControl, commandstring));

            if (s.System != null)
            {
                SystemResult r = s.System.SendCommandDirect(SystemCode.ResourceControl, 0, commandstring, 0, 0);
                // With noabort set, a non-success result is ignored and execution falls through to
                // cleanup.
                if ((r != SystemResult.Success) && (!this.NoAbort))
                {
                    throw new TestScriptActionException(this, Context, String.Format("0x{0:X04}:{1} -> {2}",
                        SystemCode.ResourceControl, commandstring, r.ToString()));
                }

                this.ManageCleanup();
            }
            else
            {
                // Unlike a failed send, this throw ignores noabort.
                throw new TestScriptActionException(this, Context, "No communication object available.");
            }

        }

        #endregion

    }
}
