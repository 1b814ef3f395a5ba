/*
 * Checks that a Word report made from a template is filled in and saved. MakeTemplate writes a
 * one-paragraph package holding a SERIAL bookmark. The test fills that bookmark and adds a
 * paragraph through WordDocument, then saves and disposes it. It reopens the file and compares the
 * paragraph texts.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EldaRix.Office.Word;
using Xunit;

namespace EldaRix.Tests.EC
{
    public class WordDocumentTests
    {
        // A report template as a test script supplies it: one paragraph with a bookmark.
        static void MakeTemplate(string path)
        {
            // The package is written out when this using block disposes it, so the file is
            // complete and closed before WordDocument opens it.
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                package.AddMainDocumentPart();
                package.MainDocumentPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body(
                    new Paragraph(
                        new Run(new Text("Serial: ")),
                        new BookmarkStart { Id = "0", Name = "SERIAL" },
                        new Run(new Text("?")),
                        new BookmarkEnd { Id = "0" })));
            }
        }

        [Fact]
        public void AReportMadeFromATemplateIsFilledInAndSaved()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-word-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "report.docx");
            MakeTemplate(path);

            WordDocument report = new WordDocument(path, true);
            Assert.True(report.ReplaceBookmarkText("SERIAL", "12345"));
            // An unknown bookmark name makes the call return false rather than throw.
            Assert.False(report.ReplaceBookmarkText("MISSING", "x"));
            report.NewParagraph("Result: PASS");
            Assert.True(report.Save());
            // The writer is disposed before the same path is opened again for reading.
            report.Dispose();

            WordDocument read = WordDocument.Open(path);
            Assert.NotNull(read);
            // Traced: the first paragraph joins "Serial: " with the bookmark's run, whose "?"
            // became "12345". The added paragraph comes second.
            Assert.Equal(new[] { "Serial: 12345", "Result: PASS" }, read.Paragraphs.Select(p => p.Text).ToArray());
            read.Dispose();
            // The recursive delete removes the report along with its folder.
            Directory.Delete(folder, true);
        }
    }
}
