using EldaRix.IO;
using EldaRix.IO.Serial;
using Xunit;

namespace EldaRix.Tests.IO
{
    public class SerialSearchTests
    {
        [Fact]
        public void SearchOnAPortThatDoesNotExistFindsNoDevice()
        {
            DeviceSearchEngine engine = new DeviceSearchEngine();
            SerialECUDevice dev = engine.AddSerialECUSearch("COM97", false, false);
            Assert.Equal(@"\\.\COM97", dev.PortName);
            Assert.Equal(DeviceStatus.Searching, dev.Status);

            int changes = 0, found = 0;
            engine.SearchStatusChanged += delegate (Device d) { changes++; };
            engine.NewDeviceFound += delegate (Device d) { found++; };

            // The port does not open: the entry becomes NoPort, the pass reports one change and
            // no device.
            engine.SearchOnce();
            Assert.Equal(DeviceStatus.NoPort, dev.Status);
            Assert.Equal(1, changes);
            Assert.Equal(0, found);
            Assert.Null(engine.GetAcquiredSerialECUDevice(97, true));

            // A second pass finds the same state, so nothing is reported.
            engine.SearchOnce();
            Assert.Equal(1, changes);
        }
        [Fact]
        public void APortAddedTwiceIsSearchedOnce()
        {
            DeviceSearchEngine engine = new DeviceSearchEngine();
            SerialECUDevice dev = engine.AddSerialECUSearch("COM97", false, false);

            // The port is already searched: the same entry comes back, or null when a duplicate
            // is to fail, and no second entry is added to probe the port again.
            Assert.Same(dev, engine.AddSerialECUSearch(97, false, false));
            Assert.Null(engine.AddSerialECUSearch("com97", false, true));
        }

        /// <summary>
        /// A serial device that shows the speed its port was set up with.
        /// </summary>
        class PortSpeedProbe : SerialDevice
        {
            public PortSpeedProbe() : base(null) { }
            public int PortSpeed { get { return Port.BaudRate; } }
        }

        [Fact]
        public void AnOpenWithoutASpeedUsesTheSpeedSetBeforeIt()
        {
            PortSpeedProbe dev = new PortSpeedProbe();
            dev.PortName = @"\\.\COM97";
            dev.BaudRate = 9600;

            // The port does not open, but it was set up at 9600 rather than 0.
            Assert.False(dev.Open());
            Assert.Equal(9600, dev.PortSpeed);
        }
    }
}
