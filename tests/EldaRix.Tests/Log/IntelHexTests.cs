/*
 * Round-trips Intel HEX text through IntelHexDocument. Import parses records into address blocks,
 * GetByte and GetUInt32 read values back by absolute address, and Write regenerates records that
 * are compared with the input or imported again. The tests cover type 04 upper-address records,
 * data past 64 KiB, an import offset, a truncated line and a rejected record type.
 */
using System.IO;
using System.Text;

using EldaRix.TextFile.IntelHex;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class IntelHexTests
    {
        /// <summary>
        /// The data records at 0x0000 and 0x0010 are contiguous, so they form one block. The type
        /// 04 record with 0001 moves the last record to 0x10000 + 0x2000, which makes a second
        /// block. Every line carries its checksum, so an exact text match after Write also checks
        /// the regenerated checksums.
        /// </summary>
        private const string Image =
            ":020000040000FA\r\n" +
            ":10000000000102030405060708090A0B0C0D0E0F78\r\n" +
            ":0400100010111213A6\r\n" +
            ":020000040001F9\r\n" +
            ":08200000AABBCCDDEEFF0011CC\r\n" +
            ":00000001FF\r\n";

        [Fact]
        public void ImportThenExportGivesTheSameFile()
        {
            IntelHexDocument doc = new IntelHexDocument();
            IntelHexReadResult result = doc.Import(new MemoryStream(Encoding.ASCII.GetBytes(Image)), null, true, 0);

            Assert.Equal(IntelHexReadResult.Complete, result);
            Assert.Equal(2, doc.Blocks.Count);
            byte value;
            // 0x12 lies in the record that starts at 0x0010 and holds 10 11 12 13.
            Assert.True(doc.GetByte(0x00012, out value));
            Assert.Equal(0x12, value);
            // 0x12004 is 0x10000 from the type 04 record, plus 0x2000, plus 4. That is the fifth
            // byte of the record, 0xEE.
            Assert.True(doc.GetByte(0x12004, out value));
            Assert.Equal(0xEE, value);

            MemoryStream output = new MemoryStream();
            Assert.True(doc.Write(output, 16, true, true, false, true));
            Assert.Equal(Image, Encoding.ASCII.GetString(output.ToArray()));
        }

        /// <summary>
        /// Data above the first 64 KiB: a block that crosses a segment boundary and a block in
        /// segment 2, written with 4-bit (type 02) segment records, read back at the same
        /// addresses; an import offset carries into the next segment; a cut-short line fails.
        /// </summary>
        [Fact]
        public void DataAboveTheFirst64KiBReadsBackAtItsAddresses()
        {
            byte[] data = new byte[32];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)(i + 1);
            IntelHexDocument doc = new IntelHexDocument();
            // The 32 bytes from 0xFFF0 end at 0x1000F, so the block crosses into the second 64 KiB
            // segment. Its last byte holds 32.
            Assert.True(doc.AddData(data, 0, 0xFFF0));
            // The middle argument picks the 64 KiB page. Page 2 with 0x0010 puts 0xAA at 0x20010
            // and 0xBB at 0x20011, as the read-back below shows.
            Assert.True(doc.AddData(new byte[] { 0xAA, 0xBB }, 2, 0x0010));
            MemoryStream output = new MemoryStream();
            // Only the second argument differs from the round-trip test's Write call. The summary
            // ties this form to type 02 segment records.
            Assert.True(doc.Write(output, 16, false, true, false, true));

            IntelHexDocument back = new IntelHexDocument();
            Assert.Equal(IntelHexReadResult.Complete, back.Import(new MemoryStream(output.ToArray()), null, true, 0));
            byte value;
            Assert.True(back.GetByte(0xFFF0, out value));
            Assert.Equal(1, value);
            Assert.True(back.GetByte(0x1000F, out value));
            Assert.Equal(32, value);
            Assert.True(back.GetByte(0x20011, out value));
            Assert.Equal(0xBB, value);

            IntelHexDocument offset = new IntelHexDocument();
            // The record address 0xF000 plus the offset 0x2000 is 0x11000, which is past 0xFFFF.
            // The fourth byte, 0x44, therefore lands at 0x11003.
            Assert.Equal(IntelHexReadResult.Complete, offset.Import(new MemoryStream(Encoding.ASCII.GetBytes(":04F000001122334462\r\n:00000001FF\r\n")), null, true, 0x2000));
            Assert.True(offset.GetByte(0x11003, out value));
            Assert.Equal(0x44, value);

            IntelHexDocument cut = new IntelHexDocument();
            // The record announces 4 data bytes but carries only 3 and no checksum. The test
            // requires only that the result is not Complete.
            Assert.NotEqual(IntelHexReadResult.Complete, cut.Import(new MemoryStream(Encoding.ASCII.GetBytes(":04001000101112\r\n:00000001FF\r\n")), null, true, 0));
        }

        [Fact]
        public void AnUnknownRecordTypeAbortsTheImport()
        {
            IntelHexDocument doc = new IntelHexDocument();
            IntelHexReadResult result = doc.Import(new MemoryStream(Encoding.ASCII.GetBytes(":0400000300001000E9\r\n:00000001FF\r\n")), null, true, 0);

            // The type 03 record makes Import return ParametersInvalid, even though a valid end
            // record follows it.
            Assert.Equal(IntelHexReadResult.ParametersInvalid, result);
        }

        [Fact]
        public void GetUInt32ReturnsAllFourBytes()
        {
            IntelHexDocument doc = new IntelHexDocument();
            Assert.Equal(IntelHexReadResult.Complete, doc.Import(new MemoryStream(Encoding.ASCII.GetBytes(Image)), null, true, 0));
            // Bytes 10 11 12 13 at 0x10 to 0x13 read back as 0x13121110, so the lowest address
            // ends up in the low byte.
            Assert.True(doc.GetUInt32(0x00010, out var value));
            Assert.Equal(0x13121110u, value);
        }
    }
}
