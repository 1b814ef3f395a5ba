/*
 * Builds Intel HEX text in a temporary folder and runs a script through HostProcedure that merges
 * two files, writes a CRC field and saves the buffer. It then reads the saved file back and checks
 * its bytes and the test statuses. The WRITE, VERIFY and PATCHED steps run in order, and each uses
 * the buffer the previous one left.
 */
using System.IO;
using System.Text;

using EldaRix.Test;
using EldaRix.TextFile.IntelHex;
using Xunit;

namespace EldaRix.Tests.Script
{
    public class HexBufferTests
    {
        /// <summary>
        /// One Intel HEX data record of up to 16 bytes.
        /// </summary>
        private static string Record(ushort address, byte[] data)
        {
            StringBuilder line = new StringBuilder();
            int sum = data.Length + (address >> 8) + (address & 0xFF);
            line.AppendFormat(":{0:X2}{1:X4}00", data.Length, address);
            foreach (byte b in data)
            {
                line.AppendFormat("{0:X2}", b);
                sum += b;
            }
            // The checksum is the two's complement of the sum's low byte, and record type 00 adds
            // nothing to it. Address 0x0280 with data 0x55 sums to 0x01+0x02+0x80+0x55 = 0xD8,
            // giving 0x28.
            line.AppendFormat("{0:X2}\r\n", (byte)(-sum));
            return line.ToString();
        }

        private static string HexFile(ushort start, int length, byte fill)
        {
            StringBuilder file = new StringBuilder();
            // Each record here holds 16 bytes, so the length rounds up to a multiple of 16, and
            // address start+k holds (fill+k) mod 256.
            for (int offset = 0; offset < length; offset += 16)
            {
                byte[] data = new byte[16];
                for (int i = 0; i < 16; i++) data[i] = (byte)(fill + offset + i);
                file.Append(Record((ushort)(start + offset), data));
            }
            file.Append(":00000001FF\r\n");
            return file.ToString();
        }

        /// <summary>
        /// The CRC field at 0x1F0 lies inside the excluded range 0x180-0x1FF, so it is outside the
        /// data it covers.
        /// </summary>
        private const string CrcScript = @"<?xml version=""1.0""?>
<testScript key=""RIG6"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""WRITE"" />
        <item key=""VERIFY"" />
        <item key=""PATCHED"" />
      </items>
    </group>
  </groups>
  <actions>
    <selectTest key=""WRITE"" />
    <loadHexFileBuffer path=""app.hex"" />
    <mergeHexFileIntoBuffer path=""cal.hex"" />
    <calculateHexBufferCRC method=""MBEXC2000_CRC32"" address=""1F0"" write=""true"">
      <Include>
        <Range start=""0"" end=""2FF"" />
      </Include>
      <Exclude>
        <Range start=""180"" end=""1FF"" />
      </Exclude>
    </calculateHexBufferCRC>
    <saveHexFileBuffer path=""out.hex"" />
    <selectTest key=""VERIFY"" />
    <loadHexFileBuffer path=""out.hex"" />
    <calculateHexBufferCRC method=""MBEXC2000_CRC32"" address=""1F0"" verify=""true"">
      <Include>
        <Range start=""0"" end=""2FF"" />
      </Include>
      <Exclude>
        <Range start=""180"" end=""1FF"" />
      </Exclude>
    </calculateHexBufferCRC>
    <selectTest key=""PATCHED"" />
    <mergeHexFileIntoBuffer path=""patch.hex"" />
    <calculateHexBufferCRC method=""MBEXC2000_CRC32"" address=""1F0"" verify=""true"">
      <Include>
        <Range start=""0"" end=""2FF"" />
      </Include>
      <Exclude>
        <Range start=""180"" end=""1FF"" />
      </Exclude>
    </calculateHexBufferCRC>
  </actions>
</testScript>";

        [Fact]
        public void AMergedBufferGetsItsCrcWrittenSavedAndVerified()
        {
            string path;
            string folder = HostProcedure.WriteScript(CrcScript, out path);
            // app.hex fills 0x000-0x1FF and cal.hex fills 0x200-0x23F, which leaves 0x240-0x2FF of
            // the CRC range unfilled.
            File.WriteAllText(Path.Combine(folder, "app.hex"), HexFile(0x0000, 0x200, 0x00));
            File.WriteAllText(Path.Combine(folder, "cal.hex"), HexFile(0x0200, 0x40, 0xA0));
            // A merge fills only the gaps of the buffer, so the patch lands in the unfilled part of the
            // CRC range.
            File.WriteAllText(Path.Combine(folder, "patch.hex"), Record(0x0280, new byte[] { 0x55 }) + ":00000001FF\r\n");

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            IntelHexDocument saved = new IntelHexDocument();
            Assert.Equal(IntelHexReadResult.Complete, saved.Import(Path.Combine(folder, "out.hex"), null, true, 0));
            byte b;
            // Address 0x10 comes from app.hex with fill 0, and 0x205 comes from cal.hex and holds
            // 0xA0 + 5 = 0xA5.
            Assert.True(saved.GetByte(0x0010, out b));
            Assert.Equal(0x10, b);
            Assert.True(saved.GetByte(0x0205, out b));
            Assert.Equal(0xA5, b);
            // The patch is merged after the save, so 0x280 is absent from out.hex.
            Assert.False(saved.GetByte(0x0280, out b));

            // The CRC field holds the two halves, then the complement of each.
            byte[] field = saved.GetPageAlignedBlock(8, 0x1F0);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal((byte)~field[i], field[i + 4]);
            }
            // Each half is stored low byte first, with the upper half first, so 0x12345678 is
            // stored as 34 12 78 56. The uint cast keeps a set top bit from making the long
            // negative.
            Assert.Equal(procedure.GetTest("WRITE").ActualDecimalValue,
                (long)((uint)(field[1] << 24 | field[0] << 16 | field[3] << 8 | field[2])));

            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("VERIFY").Status);
            // The patch byte at 0x280 is inside the included range, so the stored CRC no longer
            // matches.
            Assert.Equal(TestFunctionStatus.Fail, procedure.GetTest("PATCHED").Status);
        }
    }
}
