/*
 * Wraps a NanoBoard serial device as test equipment, opening it on a numbered serial port at 9600
 * baud and forwarding requests and identifier queries to it.
 */
using System.Threading;

using EldaRix.IO.Serial.TestEquipment;

using EldaRix.Test;

namespace EldaRix.Test.Equipment
{
    public class TestNanoBoard : TestEquipment
    {
        public NanoBoard Device { get; protected set; }


        public TestNanoBoard(string key, bool oninit)
            : base(key, oninit)
        {
            Device = new NanoBoard();
        }

        public override bool Open(int port)
        {
            Port = Device.PortName = EldaRix.IO.Serial.SerialDevice.SerialPortNameFromNumber(port);
            if (!Device.Open(9600))
            {
                return false;
            }

            // Waits two seconds after opening before asking for the identifier. A null identifier
            // closes the device and fails the open, leaving IsOpen unset.
            Thread.Sleep(2000);

            CurrentIdentifier = Device.GetIdentifier();
            if (CurrentIdentifier == null)
            {
                Device.Close();
                return false;
            }

            IsOpen = true;
            base.Open();

            return true;
        }

        /// <summary>
        /// Closes the device before the base class, and clears IsOpen last.
        /// </summary>
        public override void Close()
        {
            Device.Close();
            base.Close();
            IsOpen = false;
        }

        public NanoBoard.Response DoRequest(ushort id, uint param, out uint value)
        {
            return Device.DoRequest(id, param, out value);
        }

        public override string GetIdentifier()
        {
            return Device.GetIdentifier();
        }
    }
}
