/*
 * Reads a small Rentevan information text into a StructuredTextDocument, checks its blocks,
 * attributes and lists, then writes it back and compares the lines. Labels registered with
 * AddClosedBlockLabels form closed blocks with end markers. COLL_A and COLL_B, which have no end
 * marker, are read as open blocks inside COLLECTIONS. A second test pads a label, comment and
 * attribute with spaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EldaRix.TextFile.Structured;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class StructuredTextTests
    {
        /// <summary>
        /// The spaces around the commas in the list test how the reader splits and trims values.
        /// </summary>
        const string Input =
            "[PROPERTIES]\n" +
            "Chip Start = 0\n" +
            "Chip Length = 8000\n" +
            "[end PROPERTIES]\n" +
            "[COLLECTIONS]\n" +
            "[COLL_A]\n" +
            "RPM,TPS , ECT\n" +
            "[COLL_B]\n" +
            "MAP\n" +
            "[end COLLECTIONS]\n";

        [Fact]
        public void RentevanInformationTextIsReadIntoBlocksAndWrittenBack()
        {
            StructuredTextDocument doc = new StructuredTextDocument();
            doc.SetDocumentType(StructuredTextType.RentevanInformation);
            doc.AddClosedBlockLabels("PROPERTIES", "end PROPERTIES");
            doc.AddClosedBlockLabels("COLLECTIONS", "end COLLECTIONS");
            Assert.True(doc.Read(new MemoryStream(Encoding.ASCII.GetBytes(Input)), true));

            // "properties" finds [PROPERTIES], so block labels match regardless of case.
            StructuredTextBlock properties = doc.GetRoot().GetFirstClosedBlockWithLabel("properties");
            Assert.NotNull(properties);
            // The value "8000" is read as hex, giving 0x8000, and "CHIP LENGTH" matches "Chip
            // Length".
            Assert.Equal(0x8000u, properties.GetFirstAttributeWithLabel("CHIP LENGTH").Get32bitHexValue());

            StructuredTextBlock collections = doc.GetRoot().GetFirstClosedBlockWithLabel("COLLECTIONS");
            StructuredTextBlock a = collections.GetFirstOpenBlockWithLabel("COLL_A");
            // "RPM,TPS , ECT" is split at commas with the spaces trimmed.
            Assert.Equal(new[] { "RPM", "TPS", "ECT" }, a.GetFirstList().Values.ToArray());
            Assert.Equal("COLL_B", collections.GetNextOpenBlock().GetBlockLabel());

            MemoryStream output = new MemoryStream();
            Assert.True(doc.Write(output));
            // A UTF-8 byte order mark and either line ending may appear, so both are removed
            // before comparing. The list is written back with one space after each comma.
            string[] lines = Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF')
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] {
                "[PROPERTIES]", "Chip Start = 0", "Chip Length = 8000", "[end PROPERTIES]",
                "[COLLECTIONS]", "[COLL_A]", "RPM, TPS, ECT", "[COLL_B]", "MAP", "[end COLLECTIONS]" }, lines);
        }

        /// <summary>
        /// Block labels and comments with spaces around them are still read as labels and
        /// comments.
        /// </summary>
        [Fact]
        public void IndentedLabelsAndCommentsAreRecognised()
        {
            string input =
                "  [PROPERTIES] \n" +
                "  # chip layout\n" +
                "  Chip Length = 8000\n" +
                " [end PROPERTIES]\n";
            StructuredTextDocument doc = new StructuredTextDocument();
            doc.SetDocumentType(StructuredTextType.RentevanInformation);
            doc.AddClosedBlockLabels("PROPERTIES", "end PROPERTIES");
            Assert.True(doc.Read(new MemoryStream(Encoding.ASCII.GetBytes(input)), true));

            StructuredTextBlock properties = doc.GetRoot().GetFirstClosedBlockWithLabel("PROPERTIES");
            Assert.NotNull(properties);
            Assert.Equal(0x8000u, properties.GetFirstAttributeWithLabel("CHIP LENGTH").Get32bitHexValue());
        }
    }
}
