/*
 * Reads one ECU channel for a test script. The device and the channel key come from the action's
 * attributes. The channel is looked up on the device and a fresh reading is taken. The channel
 * object itself becomes the action result, and a formatted line is written to the log.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// An action that gets the current value of a channel and stores it in the relevant
    /// ActionResult object.
    /// </summary>
    [XmlType("readChannel")]
    public class ReadChannelAction : TestScriptAction
    {
        #region XML Sourced Properties.
        
        [XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// The key to access the Channel instance that needs reading.
        /// </summary>
        public string Key { get { return this.GetString(varKey); } }

        #endregion

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            this.WriteLine(String.Format("readChannel: Device={0}, Key={1}", this.Device, this.Key));
            // The result is set to an empty string before any lookup, so a throw from a later step
            // leaves that empty result in place.
            SetResult("");

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            Channel cha = getecuchannel(s, this.Key);

            if (cha == null)
                throw new TestScriptActionException(this, Context, "Channel " + Key + "not found.");

            if (!cha.TakeSnapshot(s.System, 3))
                throw new TestScriptActionException(this, Context, "Realtime data couldn't be read from the ECU.");

            // Truncation to 3 decimal places affects only this log line; the result keeps the
            // channel with its full value.
            WriteLine(String.Format("channel {0}: 0x{1:X}, Scaled={2} {3}, Text={4}", this.Key,
                cha.RawDecimalValue, Maths.Truncate(cha.DefiningUnitScaledValue, 3, true), cha.DefiningUnitSymbol, cha.Text));

            this.SetResult(cha);
        }

        #endregion

    }
}
