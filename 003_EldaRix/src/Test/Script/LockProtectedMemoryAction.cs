using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles locking protected memory
    /// </summary>
    [XmlType("lockProtectedMemory")]
    public class LockProtectedMemoryAction : TestScriptAction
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

            // Do the lock
            dev.System.LockProtectedData();
            // The lock is sent twice, and neither result is checked, so this action does not fail
            // on the lock itself.
            dev.System.LockProtectedData();

            // Manage cleanup
            this.ManageCleanup();

        }
        /// <summary>
        /// Also called after procedure to see if any actions can be shortened or removed.
        /// </summary>
        /// <param name="other">The other action that may cancel this one.</param>
        /// <returns>Whether or not the two match in terms of cleanup (should be removed).</returns>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            // A lock on the same device counts as a match, letting the cleanup pass drop a
            // duplicate lock.
            if (other is LockProtectedMemoryAction)
            {
                LockProtectedMemoryAction pmOther = other as LockProtectedMemoryAction;
                if (pmOther.Device == this.Device)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
