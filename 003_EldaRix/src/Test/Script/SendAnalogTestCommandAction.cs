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
    [XmlType("sendAnalogTestCommand")]
    public class SendAnalogTestCommandAction : TestScriptAction
    {
        #region XML Sourced Properties
        
        [XmlAttribute("out")]
        public string varChannel { get; set; }
        /// <summary>
        /// The output channel to control.
        /// </summary>
        public int Channel { get { return GetDec32(varChannel); } }

        /// <summary>
        /// When raw is present it takes priority and min, max and value are ignored.
        /// </summary>
        [XmlAttribute("raw")]
        public string varRaw { get; set; }
        /// <summary>
        /// The actual value to send. Can be inferred from min, max and value parameters.
        /// </summary>
        public ushort? Raw 
        {
            get 
            {
                // An absent or empty raw attribute yields null, which selects the min/max/value
                // path.
                if (!StringUtility.HasContent(varRaw))
                    return null;

                return GetDecU16(varRaw); 
            }
        }

        [XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// If raw is not supplied, this value represents the minimum amount of that the actual ratio of 'value' between 'min' and 'max' will
        /// be calculated into the raw value.
        /// </summary>
        public double? Minimum 
        {
            get 
            {
                if (!StringUtility.HasContent(varMinimum))
                    return null;

                return GetDouble(varMinimum); 
            }
        }


        [XmlAttribute("max")]
        public string varMaximum { get; set; }
        /// <summary>
        /// If raw is not supplied, this value represents the maximum amount of that the actual ratio of 'value' between 'min' and 'max' will
        /// be calculated into the raw value.
        /// </summary>
        public double? Maximum
        {
            get
            {
                if (!StringUtility.HasContent(varMaximum))
                    return null;

                return GetDouble(varMaximum);
            }
        }

        [XmlAttribute("value")]
        public string varValue { get; set; }
        /// <summary>
        /// If raw is not supplied, this value represents the target value between 'min' and 'max' that will calculated into
        /// the raw value.
        /// </summary>
        public double? Value
        {
            get
            {
                // Unlike min and max, only null is tested here, so an empty value attribute still
                // goes to GetDouble.
                if (varValue == null)
                    return null;

                return GetDouble(varValue);
            }
        }

        [XmlAttribute("noabort")]
        public string varNoAbort { get; set; }
        /// <summary>
        /// Whether to abort the test if the action failed.
        /// </summary>
        public bool NoAbort { get { return GetBool(varNoAbort); } }


        [XmlAttribute("time")]
        public string varTime { get; set; }
        /// <summary>
        /// The duration which the variable should be driven to the specified value (0 for a less specific, untimed change)
        /// </summary>
        public ushort Time { get { return GetDecU16(varTime); } }


        /// <summary>
        /// NoAbort defaults to false, so a failed send aborts unless the script overrides it.
        /// </summary>
        public SendAnalogTestCommandAction()
        {
            varNoAbort = "false";
        }

        #endregion
        

        #region Action methods
        
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            ushort r;
            if (this.Raw == null)
            {
                // need to calculate from nascent values.
                if (this.Minimum != null && this.Maximum != null && this.Value != null)
                {
                    // Clamping keeps f within 0 to 1, so the cast below never goes past the ushort
                    // range.
                    double v = this.Value.Value;
                    // ensure v is bounded between min and max.
                    v = Math.Max(v, this.Minimum.Value);
                    v = Math.Min(v, this.Maximum.Value);
                    // use doubles as scaling may not be linear.
                    double f = (v - this.Minimum.Value) / (this.Maximum.Value - this.Minimum.Value);
                    // The cast truncates instead of rounding, so only value equal to max reaches
                    // 65535.
                    r = (ushort)(f * ushort.MaxValue);
                }
                else
                {
                    throw new TestScriptActionException(this, Context, "If no raw value is supplied, you must supply min, max and value parameters.");
                }
            }
            else
            {
                r = this.Raw.Value;
            }

            // Uses the same "OA" layout as sendTestCommand analog, with the raw value as parameter
            // 1 and time as parameter 2. Five digits hold any ushort.
            string commandstring = String.Format("OA{0:D02}{1:D05}_{2:D05}", this.Channel, r, this.Time);

            WriteLine(String.Format("sendAnalogTestCommand: Device={0}, Code=0x{1:X04}, String={2}", 
                this.Device, SystemCode.ResourceControl, commandstring));

            if (s.System != null)
            {
                SystemResult res = s.System.SendCommandDirect(SystemCode.ResourceControl, 0, commandstring, 0, 0);

                if ((res != SystemResult.Success) && (!this.NoAbort))
                {
                    throw new TestScriptActionException(this, Context, String.Format("0x{0:X04}:{1} -> {2}",
                        SystemCode.ResourceControl, commandstring, res.ToString()));
                }

                this.ManageCleanup();
            }
            else
            {
                throw new TestScriptActionException(this, Context, "No communication object available.");
            }

        }

        #endregion

    }
}
