/*
 * Wraps a DalreTorSimulator as a piece of test equipment, creating the simulator and setting its
 * port name in either constructor; the two-argument form passes false for the base class's oninit
 * flag.
 */
using EldaRix.Collections;
using EldaRix.IO.Serial.ObmenixRs422;

using EldaRix.Test;

namespace EldaRix.Test.Equipment
{
    public class TestDalreTorSimulator : TestEquipment
    {
        public DalreTorSimulator Simulator { get; protected set; }

        public TestDalreTorSimulator(string key, string portname)
            : base(key, false)
        {
            Simulator = new DalreTorSimulator();
            Simulator.PortName = portname;
        }

        public TestDalreTorSimulator(string key, string portname, bool oninit)
            : base(key, oninit)
        {
            Simulator = new DalreTorSimulator();
            Simulator.PortName = portname;
        }
    }
}
