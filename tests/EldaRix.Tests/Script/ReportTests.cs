/*
 * Writes a Word template with bookmarked fields and runs a script that fills them from a variable,
 * a test result and text with a placeholder. The script then saves the report, and the test opens
 * the saved file and checks each paragraph's text.
 */
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EldaRix.Office.Word;
using Xunit;

namespace EldaRix.Tests.Script
{
    public class ReportTests
    {
        /// <summary>
        /// The bookmark named after the field wraps the "?" run. The id pairs BookmarkStart with
        /// BookmarkEnd, so each field needs its own id.
        /// </summary>
        private static Paragraph Field(string name, string id)
        {
            return new Paragraph(new Run(new Text(name + ": ")),
                new BookmarkStart { Name = name, Id = id }, new Run(new Text("?")), new BookmarkEnd { Id = id });
        }

        /// <summary>
        /// A Word template with a bookmarked field for each report field.
        /// </summary>
        private static void WriteTemplate(string path)
        {
            // Disposing the document writes the template before the script reads it.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                main.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body(Field("OPERATOR", "1"), Field("SUPPLY", "2"), Field("STATION", "3")));
            }
        }

        [Fact]
        public void AReportHoldsTheFieldTextOnceSaved()
        {
            string path;
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG7"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""SUPPLY"" />
      </items>
    </group>
  </groups>
  <actions>
    <createReport dev=""UUT"" template=""report.docx"" />
    <setVar key=""who"" value=""Ann"" />
    <setReportFieldFromVar dev=""UUT"" field=""OPERATOR"" key=""who"" />
    <selectTest key=""SUPPLY"" />
    <setVar key=""v"" value=""12.1"" />
    <setResultFromVar key=""v"" />
    <setReportFieldFromResult dev=""UUT"" field=""SUPPLY"" />
    <setReportField dev=""UUT"" field=""STATION"" value=""Bench {who}"" />
    <saveReport dev=""UUT"" />
  </actions>
</testScript>", out path);
            WriteTemplate(Path.Combine(folder, "report.docx"));

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            // After saveReport, no report remains in Reports and exactly one file has been
            // generated, named after the script key.
            Assert.Empty(procedure.Reports);
            string saved = procedure.GeneratedFileList.Single();
            Assert.StartsWith("RIG7_", Path.GetFileName(saved));

            WordDocument report = WordDocument.Open(saved);
            string[] text = report.Paragraphs.Select(p => p.Text).ToArray();
            report.Dispose();
            File.Delete(saved);

            // Each "?" is replaced by the field value, and {who} in the STATION value is expanded
            // from the variable set earlier.
            Assert.Equal(new[] { "OPERATOR: Ann", "SUPPLY: 12.1", "STATION: Bench Ann" }, text);
        }
    }
}
