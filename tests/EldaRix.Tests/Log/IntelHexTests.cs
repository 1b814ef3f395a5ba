using System.IO;
using System.Text;

using EldaRix.TextFile.IntelHex;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class IntelHexTests
    {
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
            Assert.True(doc.GetByte(0x00012, out value));
            Assert.Equal(0x12, value);
            Assert.True(doc.GetByte(0x12004, out value));
            Assert.Equal(0xEE, value);

            MemoryStream output = new MemoryStream();
            Assert.True(doc.Write(output, 16, true, true, false, true));
            Assert.Equal(Image, Encoding.ASCII.GetString(output.ToArray()));
        }

        [Fact]
        public void AnUnknownRecordTypeAbortsTheImport()
        {
            IntelHexDocument doc = new IntelHexDocument();
            IntelHexReadResult result = doc.Import(new MemoryStream(Encoding.ASCII.GetBytes(":0400000300001000E9\r\n:00000001FF\r\n")), null, true, 0);

            Assert.Equal(IntelHexReadResult.ParametersInvalid, result);
        }
    }
}
