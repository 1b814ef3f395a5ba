/*
 * Tests Ethernet discovery. A UDP advert string is parsed into device fields. Sent to loopback
 * port 7749, the same advert makes RENTEVANEthernetBusDevice raise NewDeviceAdded for a device
 * that connects over TCP to port 7750. A listener thread plays the unit: it captures the 16-byte
 * login and logout packets and answers each with a zero byte. Waits and joins use ten-second
 * limits, so a missing step fails the test instead of hanging it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using EldaRix.IO;
using EldaRix.IO.Ethernet;
using Xunit;

namespace EldaRix.Tests.IO
{
    public class EthernetTests
    {
        /// <summary>
        /// Fields are split on ';'. The checks below read ECU as the function, A as application
        /// software, 2 as the node index, model 940 from the identifier and 12345 as the serial.
        /// </summary>
        const string Advert = "~TC;ECU;A;2;#940BC050;12345";

        /// <summary>
        /// Loops because NetworkStream.Read can return fewer bytes than asked. If the stream ends
        /// early, the rest of the 16 bytes stay zero, and the count read is not returned.
        /// </summary>
        static byte[] readpacket(NetworkStream ns)
        {
            byte[] packet = new byte[16];
            int n = 0;
            while (n < packet.Length)
            {
                int r = ns.Read(packet, n, packet.Length - n);
                if (r <= 0)
                    break;
                n += r;
            }
            return packet;
        }

        [Fact]
        public void AdvertIsParsedIntoItsFields()
        {
            RENTEVANDeviceAdvert advert = RENTEVANDeviceAdvert.TryParse(Advert);
            Assert.Equal(DeviceFunction.ECU, advert.Function);
            Assert.True(advert.IsApplicationSoftware);
            Assert.Equal(2, advert.NodeIndex);
            Assert.Equal("940", advert.Identifier.Model);
            Assert.Equal(12345, advert.SerialNumber);

            // A wrong leading tag or a non-numeric node index makes TryParse return null.
            Assert.Null(RENTEVANDeviceAdvert.TryParse("~XX;ECU;A;2;#940BC050;12345"));
            Assert.Null(RENTEVANDeviceAdvert.TryParse("~TC;ECU;A;two;#940BC050;12345"));
        }

        [Fact]
        public void AdvertOnLoopbackBringsADeviceThatLogsIn()
        {
            // The test plays the unit: it accepts the TCP connection, answers the login and the
            // logout with result 0 (success).
            TcpListener listener = new TcpListener(IPAddress.Loopback, 7750);
            listener.Start();
            byte[] login = null, logout = null;
            Thread unit = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream ns = client.GetStream();
                    login = readpacket(ns);
                    ns.WriteByte(0);
                    logout = readpacket(ns);
                    ns.WriteByte(0);
                }
            });
            unit.Start();

            RENTEVANEthernetBusDevice bus = new RENTEVANEthernetBusDevice(null);
            IPDevice found = null;
            ManualResetEvent added = new ManualResetEvent(false);
            // The handler passes the device out and signals the test, which blocks on the event
            // below.
            bus.NewDeviceAdded += delegate (Device d) { found = (IPDevice)d; added.Set(); };
            Assert.True(bus.Open());
            try
            {
                using (UdpClient udp = new UdpClient())
                {
                    byte[] data = Encoding.ASCII.GetBytes(Advert);
                    // The advert is sent from loopback, and the device endpoint checked below
                    // takes that address.
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 7749));
                }
                Assert.True(added.WaitOne(10000));
                Assert.Equal(IPAddress.Loopback, found.EndPoint.Address);
                Assert.Same(found, bus.GetFirstDeviceWithIP(IPAddress.Loopback));

                // Directive byte then this machine's name, zero padded.
                Assert.Equal((byte)RENTEVANEthernetDirectives.LogIn, login[0]);
                string name = Environment.MachineName;
                // The name field is 15 bytes from offset 1. A longer machine name is cut to 15
                // characters; a shorter one is zero padded, and TrimEnd strips the padding before
                // comparing.
                Assert.Equal(name.Substring(0, Math.Min(15, name.Length)), Encoding.ASCII.GetString(login, 1, 15).TrimEnd('\0'));

                // Closing the device sends the logout packet, which the unit thread reads before
                // it answers and exits.
                found.Close();
                Assert.True(unit.Join(10000));
                Assert.Equal((byte)RENTEVANEthernetDirectives.LogOut, logout[0]);
            }
            finally
            {
                // Runs even when an assertion fails, so the bus and port 7750 are released for
                // later runs.
                bus.Close();
                listener.Stop();
            }
        }
    }
}
