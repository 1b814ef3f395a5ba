using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles setting a flag regarding communications and its impact on security
    /// </summary>
    [XmlType("setUseCommsSecurityCode")]
    public class SetUseCommsSecurityCodeAction : TestScriptAction
    {
        #region XML Properties

        /// <summary>
        /// The flag for whether or not to use the code
        /// </summary>
        [XmlAttribute("use")]
        public string varUseCode { get; set; }

        /// <summary>
        /// The flag for whether or not to use the code
        /// </summary>
        public bool UseCode
        {
            get
            {
                return GetBool(varUseCode);
            }
        }

        /// <summary>
        /// The code to use if using the code
        /// </summary>
        [XmlAttribute("code")]
        public string varSecurityCode { get; set; }

        /// <summary>
        /// The code to use if using the code
        /// </summary>
        public string SecurityCode
        {
            get
            {
                return GetString(varSecurityCode);
            }
        }


        #endregion

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            // Always call into base implmentation
            base.Execute(context);

            // Get the device
            EldaRix.Test.Equipment.TestECUSystem dev = this.getdevicekeyasECU();
            // With no device this does nothing and reports no failure, unlike the other actions.
            if (dev != null && dev.System != null)
            {

                // The flag and code are resolved from script variables at execute time.
                dev.System.SetGroupSecurityProperites(this.UseCode, this.SecurityCode);

            }

        }
    }
}
