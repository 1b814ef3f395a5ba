/*
 * Checks how settings objects merge a higher level into a lower one. Each higher level is written
 * with XmlFiler to a memory stream and read back before Merge, so it reaches Merge in the form it
 * has when read from a file. The asserts then show which values of the lower object change and
 * which stay. Global, session and communication settings are covered, the last one with its
 * serial-port and CAN-channel lists.
 */
using System;
using System.IO;
using EldaRix;
using EldaRix.App.Settings;
using Xunit;

namespace EldaRix.Tests.App
{
    public class SettingsTests
    {
        /// <summary>The host program derives its session settings.</summary>
        public class HostSessionSettings : BaseSessionSettings
        {
        }

        [Fact]
        public void MergeTakesOnlyTheValuesTheHigherLevelSets()
        {
            // Lower sets all three values; the checksummed expiry of 30 days is the one the higher
            // level will leave unset.
            var lower = new GlobalApplicationSettings();
            lower.WarnOnTemplateConversionErrors = false;
            lower.ChecksumlessDataExpiryTime = TimeSpan.FromDays(7);
            lower.ChecksummedDataExpiryTime = TimeSpan.FromDays(30);

            // A higher-level settings file, saved and read back, that sets two values only.
            var written = new GlobalApplicationSettings();
            // Only these two values are set on the written object, so ChecksummedDataExpiryTime
            // keeps its default there.
            written.WarnOnTemplateConversionErrors = true;
            written.ChecksumlessDataExpiryTime = TimeSpan.FromDays(3);
            GlobalApplicationSettings higher;
            using (var stream = new MemoryStream())
            {
                Assert.True(XmlFiler<GlobalApplicationSettings>.Write(stream, written));
                // Write leaves the stream at its end and Read works from the current position, so
                // the stream is rewound first.
                stream.Position = 0;
                higher = XmlFiler<GlobalApplicationSettings>.Read(stream);
            }
            Assert.NotNull(higher);

            // Trace: warn goes from false to true and checksumless expiry from 7 to 3 days, both
            // taken from higher; checksummed expiry stays 30 days because higher never set it.
            lower.Merge(higher);
            Assert.True(lower.WarnOnTemplateConversionErrors);
            Assert.Equal(TimeSpan.FromDays(3), lower.ChecksumlessDataExpiryTime);
            Assert.Equal(TimeSpan.FromDays(30), lower.ChecksummedDataExpiryTime);

            // A null higher level changes nothing, so the merged true value is still there.
            lower.Merge(null);
            Assert.True(lower.WarnOnTemplateConversionErrors);

            var session = new HostSessionSettings { CurrentProjectPathname = "a.pjx" };
            // A default session sets no pathname, so a.pjx stays; the next one sets b.pjx, which
            // replaces it.
            session.Merge(new HostSessionSettings());
            Assert.Equal("a.pjx", session.CurrentProjectPathname);
            session.Merge(new HostSessionSettings { CurrentProjectPathname = "b.pjx" });
            Assert.Equal("b.pjx", session.CurrentProjectPathname);
        }

        /// <summary>
        /// Ports and channels of a higher level are merged into the entries with the same name or
        /// CAN ids, and added when new.
        /// </summary>
        [Fact]
        public void CommunicationSettingsMergeJoinsPortsAndChannels()
        {
            // Lower starts with comms off, interfaces not connected as ECUs, COM1 enabled at 9600
            // and CAN channel 1 enabled at 500 kbit.
            var lower = new CommunicationSettings();
            lower.IsCommsEnabled = false;
            lower.ConnectInterfacesAsECUs = false;
            lower.AddSerialPort("COM1", true).DefaultRealtimeBaudRate = 9600;
            lower.AddCANChannel(1, UserCANBaudRate.Kbits500, true);

            var written = new CommunicationSettings();
            written.IsCommsEnabled = true;
            // COM1 goes straight into the list with a new rate and no IsEnabled set, so Merge has
            // to match it to lower's COM1 by name rather than add a second COM1.
            written.SerialPorts.AddLast(new SerialPortSettings { Name = "COM1", DefaultRealtimeBaudRate = 19200 });
            // Port number 3 gives a port named COM3, as the lookup after the merge shows.
            written.AddSerialPort(3, true);
            written.AddCANChannel(1, UserCANBaudRate.Kbits1000, false);
            written.AddCANChannel(2, UserCANBaudRate.Kbits250, true);
            CommunicationSettings higher;
            using (var stream = new MemoryStream())
            {
                Assert.True(XmlFiler<CommunicationSettings>.Write(stream, written));
                stream.Position = 0;
                higher = XmlFiler<CommunicationSettings>.Read(stream);
            }
            Assert.NotNull(higher);

            lower.Merge(higher);
            Assert.True(lower.IsCommsEnabled);
            Assert.False(lower.ConnectInterfacesAsECUs);
            // Trace: COM1 is joined, not duplicated, so there are two ports, COM1 now at 19200
            // (Baud19200) and still enabled, and COM3 added as enabled.
            Assert.Equal(2, lower.SerialPorts.Count);
            SerialPortSettings com1 = lower.GetSerialPortSettings("COM1");
            Assert.True(com1.IsEnabled);
            Assert.Equal(StandardSerialBaudRate.Baud19200, com1.DefaultRealtimeSpeed);
            Assert.True(lower.GetSerialPortSettings("COM3").IsEnabled);
            // Channel 1 takes higher's 1000 kbit and its disabled flag, and channel 2 is added
            // last under the name CAN2.
            Assert.Equal(2, lower.CANChannels.Count);
            CANChannelSettings channel1 = lower.CANChannels.First.Value;
            Assert.Equal(1, channel1.StandardCANChannel);
            Assert.Equal(UserCANBaudRate.Kbits1000, channel1.UserBaudRate);
            Assert.False(channel1.IsEnabled);
            Assert.Equal("CAN2", lower.CANChannels.Last.Value.ChannelName);
        }
    }
}
