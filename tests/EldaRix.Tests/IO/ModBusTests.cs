using System.Text;

using EldaRix.IO.ModBus;
using EldaRix.IO.Serial.ObmenixRs422;
using Xunit;

namespace EldaRix.Tests.IO
{
    public class ModBusTests
    {
        [Fact]
        public void RemoteModeFrameCarriesItsCRCLowByteFirst()
        {
            // Write single coil 402 (0x0192) on, CRC-16/Modbus of the first six bytes = 0xFA2D.
            byte[] frame = ModBusRTUUtil.WriteCoil(402, true);
            Assert.Equal(new byte[] { 0x00, 0x05, 0x01, 0x92, 0xFF, 0x00, 0x2D, 0xFA }, frame);

            // The supply echoes a write; the echo checks out.
            Assert.Equal(ModBusRTUUtil.Result.Success, ModBusRTUUtil.GetWriteCoil(frame, frame.Length));
        }

        [Fact]
        public void RegisterRepliesAreCheckedBeforeTheyAreRead()
        {
            // Two registers holding 12.5 as a big-endian float, then the CRC.
            byte[] reply = new byte[] { 0x00, 0x03, 0x04, 0x41, 0x48, 0x00, 0x00, 0x7E, 0xD9 };
            double value;
            Assert.Equal(ModBusRTUUtil.Result.Success, ModBusRTUUtil.GetRegisterFloat(reply, reply.Length, out value));
            Assert.Equal(12.5, value);

            Assert.Equal(ModBusRTUUtil.Result.ShortFrame, ModBusRTUUtil.GetRegisterFloat(reply, 7, out value));

            reply[4] ^= 0x01;
            Assert.Equal(ModBusRTUUtil.Result.CRCFail, ModBusRTUUtil.GetRegisterFloat(reply, reply.Length, out value));

            // An exception reply (function | 0x80, code 2) is five bytes.
            byte[] exception = new byte[] { 0x00, 0x83, 0x02, 0x91, 0x31 };
            ushort word;
            Assert.Equal(ModBusRTUUtil.Result.DeviceException, ModBusRTUUtil.GetRegisterU16(exception, exception.Length, out word));
        }
        [Fact]
        public void AceLinkSimulatorFramesCarryTheCCITTCRC()
        {
            // The simulator's frame CRC is CRC-16/KERMIT (CCITT, reflected, start 0): the check
            // value of "123456789" is 0x2189.
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x2189, DalreTorSimulator.GetMessageCrc(data, (ushort)data.Length));
        }

        [Fact]
        public void BatteryVoltageAndSystemFuelPressureKeepTheirOwnBytes()
        {
            // RevisionJ frame: battery voltage is byte 46 (0.2 V steps), fuel pressure byte 47
            // (0.5 steps).
            ObmenixIncomingMessage message = new ObmenixIncomingMessage(DalreTorProtocol.RevisionJ);
            message.BatteryVoltage = 28.0f;
            message.SystemFuelPressure = 60.0f;

            Assert.Equal(28.0f, message.BatteryVoltage);
            Assert.Equal(60.0f, message.SystemFuelPressure);
            Assert.Equal(140, message.DataBytes[46]);
        }
    }
}
