using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.Logging.Onboard;

namespace EldaRix.Test.Equipment
{
    /// <summary>
    /// An ECU on the test rig: the device it was found on, the system that talks to it, its
    /// template, and the on-board logger attached to it by the script.
    /// </summary>
    public class TestECUSystem : TestEquipment
    {
        public Device Device { get; set; }

        public ECUSystem System { get; set; }

        public Ec3Document Template { get; set; }

        public DataLogger Logger { get; set; }

        /// <summary>
        /// The sessions found on the ECU's SD-card logger.
        /// </summary>
        public Type3LoggerSpanList SDLogSpans { get; set; }

        public TestECUSystem(string key)
            : base(key, false)
        {
        }

        public TestECUSystem(string key, bool oninit)
            : base(key, oninit)
        {
        }

        public override void Close()
        {
            if (System != null)
                System.CloseAndRemoveAllDevices();
            base.Close();
        }
    }
}
