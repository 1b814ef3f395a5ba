using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles unlocking protected memory
    /// </summary>
    [XmlType("unlockProtectedMemory")]
    public class UnlockProtectedMemoryAction : TestScriptAction
    {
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
            if (dev == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }


            // Use the device to unlock
            EldaRix.IO.SystemResult sysResult = dev.System.UnlockProtectedData();

            
            // The unlock is requested twice, and only the result of the second call is checked.
            sysResult = dev.System.UnlockProtectedData();
            if (sysResult != EldaRix.IO.SystemResult.Success)
            {
                throw new TestScriptActionException(this, Context,
                    string.Format("Failed to unlock protected memory with result {0}",
                      sysResult.ToString()));
            }

            // And manage clean up!
            this.ManageCleanup();
        }

        #region Cleanup


        /// <summary>
        /// Gets a flag indicating whether or not this action needs specific cleanup upon exiting a procedure.
        /// </summary>
        [XmlIgnoreAttribute]
        public override bool ShouldCleanup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the cleanup action to perform.
        /// </summary>
        /// <returns>The cleanup action to perform on exiting procedure.</returns>
        protected override TestScriptAction getCleanupAction()
        {
            // The cleanup action targets this action's device.
            return new LockProtectedMemoryAction()
            {
                varDevice = this.Device
            };
        }

        /// <summary>
        /// Also called after procedure to see if any actions can be shortened or removed.
        /// </summary>
        /// <param name="other">The other action that may cancel this one.</param>
        /// <returns>Whether or not the two match in terms of cleanup (should be removed).</returns>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            // An unlock never cancels against another action, so its relock cleanup is always
            // kept.
            return false;
        }

        #endregion

    }
}
