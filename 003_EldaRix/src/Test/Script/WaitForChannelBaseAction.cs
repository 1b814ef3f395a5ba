using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.IO;
using EldaRix.Test.Equipment;
using System.Threading;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that waits until a channel is inside a specified value range (and optionally
    /// sends a control command to assist in this act)
    /// </summary>
    public abstract class WaitForChannelBaseAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// The key to access the Channel instance which must be measured.
        /// </summary>
        public string Key  {get {return this.GetString(varKey);}}


        [XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// The information message to be displayed to the user during the wait.
        /// </summary>
        public string Message {get { return this.GetString(varMessage);}}


        [XmlAttribute("noabort")]
        public string varDoNotAbort { get; set; }
        /// <summary>
        /// Whether to continue testing if the limits are not reached.
        /// </summary>
        public bool DoNotAbort
        {
            get
            {
                return GetBool(this.varDoNotAbort);
            }
        }

        /// <summary>
        /// maxtime is compared with elapsed milliseconds in the wait loop, so it is in
        /// milliseconds.
        /// </summary>
        [XmlAttribute("maxtime")]
        public string varMaximumTime { get; set; }
        /// <summary>
        /// The maximum time before an abort is triggered.
        /// </summary>
        public double MaximumTime
        {
            get
            {
                return GetDouble(this.varMaximumTime);
            }
        }

        /// <summary>
        /// Also compared with elapsed milliseconds; when null, the command is sent only after the
        /// loop ends.
        /// </summary>
        [XmlElement("controlCommandTime")]
        public string varControlCommandTime { get; set; }
        /// <summary>
        /// The timer count at which the control command will be sent.
        /// </summary>
        public double? ControlCommandTime
        {
            get
            {
                if (String.IsNullOrEmpty(varControlCommandTime))
                    return null;

                return GetDouble(this.varControlCommandTime);
            }
        }

        [XmlElement("controlCommand")]
        public string varControlCommand { get; set; }
        /// <summary>
        /// The control command to be sent at the control command time.
        /// </summary>
        public string ControlCommand
        {
            get
            {
                return GetString(this.varControlCommand);
            }
        }

        #endregion

        public WaitForChannelBaseAction()
        {
            // The default keeps failure to reach the range fatal.
            varDoNotAbort = "False";
        }


        #region Action methods

        /// <summary>
        /// Null min or max leaves that side unbounded. A non-null increase turns going past the far
        /// limit into an immediate failure instead of a wait.
        /// </summary>
        protected void execute(TestContext context, double? min, double? max, bool? increase)
        {
            base.Execute(context);

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            Channel cha = getecuchannel(s, this.Key);

            if (cha == null)
                throw new TestScriptActionException(this, Context, "Channel " + Key + "not found.");

            bool controlCommandSent = false;
            bool inRange = false;

            // get hold of the relevant control command once.
            EC3.Ec3CommandFunction cmd = null;
            if (!String.IsNullOrEmpty(ControlCommand))
            {
                cmd = getscriptcommand(s, this.ControlCommand);

                if (cmd == null)
                    throw new TestScriptActionException(this, Context, "ControlCommand " + ControlCommand + " not found.");
            }

            // notify the testing procedure of the initiation of this wait.
            Context.Procedure.SetProgress(this.Message, this.MaximumTime, 0);

            string s1;

            DateTime start = DateTime.Now;
            TimeSpan ts = TimeSpan.FromSeconds(0);
            // A do-while takes at least one reading even when maxtime is 0 or negative.
            do
            {
                if (!cha.TakeSnapshot(s.System, 3))
                    throw new TestScriptActionException(this, Context, "Realtime data couldn't be read from the ECU during wait for channel value action.");

                // throw an error if we've overshot.
                if (increase != null)
                {
                    // Rising toward the range and going above max counts as overshoot, and this
                    // throws even when noabort is set.
                    if ((max != null) && (increase.Value  && (cha.DefiningUnitScaledValue > max.Value)))
                        throw new TestScriptActionException(this, Context, 
                            "While waiting for channel value to increase, the value was higher than the maximum allowed.");

                    if ((min != null) && (!increase.Value && (cha.DefiningUnitScaledValue < min.Value)))
                        throw new TestScriptActionException(this, Context,
                            "While waiting for channel value to decrease, the value was lower than the minimum allowed.");
                }

                // notify the progress bar of the period that has elapsed and the current channel value.
                ts = DateTime.Now - start;
                System.Text.StringBuilder sb = new StringBuilder();
                sb.Append(this.Message);
                sb.Append(". Current=");
                sb.Append(cha.TextWithUnitSymbol);

                if (min != null)
                {
                    sb.Append(", TargetMin=");
                    sb.Append(min.Value.ToString());
                }

                if (max != null)
                {
                    sb.Append(", TargetMax=");
                    sb.Append(max.Value.ToString());
                }

                s1 = sb.ToString();

                // check to see if we're in range and act accordingly.
                if ((min == null || cha.DefiningUnitScaledValue >= min) && (max == null || cha.DefiningUnitScaledValue <= max))
                {
                    // the condition has been attained and the exit loop can be triggered naturally.
                    Context.Procedure.SetProgress(s1, this.MaximumTime, this.MaximumTime);
                    inRange = true;
                    break;
                }


                // check if the control command is to be sent.
                if ((!String.IsNullOrEmpty(this.ControlCommand)) && (this.ControlCommandTime != null))
                {
                    // Once the time has passed, the command is sent on the first poll only.
                    if (!controlCommandSent && ts.TotalMilliseconds >= this.ControlCommandTime.Value)
                    {
                        SystemResult r = s.System.SendCommandDirect(cmd.CommandCode, 0, cmd.CommandString, 0, 0);

                        if (r != SystemResult.Success)
                            throw new TestScriptActionException(this, Context, r.ToString());

                        controlCommandSent = true;
                    }
                }

                // set the progress bar and sleep.
                Thread.Sleep(500);

                ts = DateTime.Now - start;
                Context.Procedure.SetProgress(s1, this.MaximumTime, ts.TotalMilliseconds);


            } while (ts.TotalMilliseconds < this.MaximumTime);


            // if the control command hasn't been sent at all yet (due to an error in it's timing), then just send it now.
            if ((!String.IsNullOrEmpty(this.ControlCommand)) && (!controlCommandSent))
            {
                SystemResult r = s.System.SendCommandDirect(cmd.CommandCode, 0, cmd.CommandString, 0, 0);

                if (r != SystemResult.Success)
                    throw new TestScriptActionException(this, Context, r.ToString());

            }

            // throw an error based on wether we're in range.
            if (!inRange && !this.DoNotAbort)
                throw new TestScriptActionException(this, Context, "Failed to reach target range for channel value, cannot continue with test.");
        }

        #endregion
    }
}
