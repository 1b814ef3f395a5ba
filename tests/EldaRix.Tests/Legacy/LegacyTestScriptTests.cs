/*
 * Tests how LegacyTestScript reads rig-format script files. Each test writes lines into its own
 * temporary folder, reads them back, and checks the parsed commands and their parameters, plus the
 * errors and warnings recorded against line numbers. xUnit builds a new instance for each test and
 * disposes it afterwards, so each test gets a fresh folder that is deleted with everything in it.
 * The last test reads the whole folder at once and relies on that isolation for its counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EldaRix.Test.Legacy;
using Xunit;

namespace EldaRix.Tests.Legacy
{
    public class LegacyTestScriptTests : IDisposable
    {
        private readonly string m_folder;

        public LegacyTestScriptTests()
        {
            // The "N" format gives 32 hex digits without hyphens, so every instance gets a folder
            // name of its own.
            m_folder = Path.Combine(Path.GetTempPath(), "EldaRixLegacy_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the rig files the test wrote; without it the
            // delete would fail on a non-empty folder.
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Joins the lines with CRLF, with no newline after the last one, and overwrites any file
        /// of the same name. It returns the full path, so Read always gets an absolute path inside
        /// the test folder.
        /// </summary>
        private string write(string name, params string[] lines)
        {
            string path = Path.Combine(m_folder, name);
            File.WriteAllText(path, string.Join("\r\n", lines));
            return path;
        }

        [Fact]
        public void ReadTurnsTheScriptBlockIntoCommandsWithTheirParameters()
        {
            // Only the six lines between "start script" and "End Script" become commands. The
            // "Sleep, 999" in the display block does not, the lower-case start marker is still
            // recognised, and full-line and trailing # comments are stripped.
            string path = write("pump.rig",
                "# Pump controller end-of-line test",
                "Start Header",
                "Title, Pump controller   # shown in the window title",
                "End Header",
                "Start Display",
                "Sleep, 999",
                "End Display",
                "start script",
                "    SetCurrentTest, T_SUPPLY, 12.0    # expected result after the key",
                "PSU_SetVoltage,PSU1,13.8",
                "# a full-line comment inside the script",
                "TellUser, \"Harness\", \"Connect the harness\"",
                "RelaysOn, 3, 4,",
                "BitTest, 0F, 04",
                "VerifyTestRange, 11.5, 12.5",
                "End Script");

            var script = new LegacyTestScript();
            Assert.True(script.Read(path));
            Assert.Empty(script.Errors);
            Assert.Empty(script.Warnings);

            var cmds = script.Script.ToArray();
            Assert.Equal(6, cmds.Length);
            var current = Assert.IsType<LegacyTest_SetCurrentTest>(cmds[0]);
            Assert.Equal("T_SUPPLY", current.TestItemKey);
            Assert.Equal("12.0", current.ExpectedResult);
            // Line numbers count from 1 over the whole file, not within the script block. The
            // SetCurrentTest line is the file's ninth line.
            Assert.Equal(9, script.ScriptCommandDefinitions.Attributes.First.Value.LineNumber);
            var psu = Assert.IsType<LegacyTest_PSU_SetVoltage>(cmds[1]);
            Assert.Equal("PSU1", psu.DeviceKey);
            Assert.Equal(13.8, psu.Voltage);
            // The rig reader takes no string literals: quotes stay part of the item.
            var tell = Assert.IsType<LegacyTest_TellUser>(cmds[2]);
            Assert.Equal("\"Harness\"", tell.Title);
            Assert.Equal("\"Connect the harness\"", tell.Message);
            // The trailing comma after 4 adds no relay, so the list holds just 3 and 4.
            Assert.Equal(new[] { 3, 4 }, Assert.IsType<LegacyTest_RelaysOn>(cmds[3]).RelayNumbers);
            var bit = Assert.IsType<LegacyTest_BitTest>(cmds[4]);
            // BitTest parameters are read as hex, so "0F" gives 15 and "04" gives 4.
            Assert.Equal(0x0F, bit.Mask);
            Assert.Equal(0x04, bit.Target);
            var range = Assert.IsType<LegacyTest_VerifyTestRange>(cmds[5]);
            Assert.Equal(11.5, range.MinimumValue);
            Assert.Equal(12.5, range.MaximumValue);
        }

        [Fact]
        public void ABoxFileDownloadReadsItsPathAndBothFlags()
        {
            var script = new LegacyTestScript();
            // The two flags map in order: the first to DataFirst, the second to IntegrateWithCode.
            Assert.True(script.Read(write("box.rig", "Start Script", "ECU_DownloadBoxFile, ECU1, settings.bx, false, true", "End Script")));

            var box = Assert.IsType<LegacyTest_ECU_DownloadBoxFile>(Assert.Single(script.Script));
            Assert.Equal("ECU1", box.DeviceKey);
            Assert.Equal("settings.bx", box.Pathname);
            Assert.False(box.DataFirst);
            Assert.True(box.IntegrateWithCode);
        }

        [Fact]
        public void ARelayCommandSavesAndLoadsAsXml()
        {
            var script = new LegacyTestScript();
            Assert.True(script.Read(write("relays.rig", "Start Script", "RelaysOff, 5, 2", "End Script")));

            // An XML round trip keeps the relay numbers in script order (5 then 2), not sorted.
            var serializer = new XmlSerializer(typeof(LegacyTest_RelaysOff));
            var xml = new StringWriter();
            serializer.Serialize(xml, script.Script.First.Value);
            var loaded = (LegacyTest_RelaysOff)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(new[] { 5, 2 }, loaded.RelayNumbers);
        }

        [Fact]
        public void ReadReportsMalformedCommandsByLineAndKeepsTheRest()
        {
            string path = write("bad.rig",
                "Start Script",
                "Sleep",
                "Sleep, soon",
                "NoSuchCommand, 1",
                "Sleep, 100",
                "End Script");

            var script = new LegacyTestScript();
            Assert.True(script.Read(path));

            // A short parameter list and an unreadable parameter are both parameter errors.
            var errors = script.Errors.ToArray();
            Assert.Equal(2, errors.Length);
            Assert.All(errors, e => Assert.Equal(LegacyTestScript.ErrorType.CommandInvalidParameters, e.Type));
            Assert.Equal(new[] { 2, 3 }, errors.Select(e => e.LineNumber));
            Assert.Contains("Parameter count incorrect.", errors[0].Message);

            var warning = Assert.Single(script.Warnings);
            Assert.Equal(LegacyTestScript.ErrorType.CommandNotRecognized, warning.Type);
            Assert.Equal(4, warning.LineNumber);

            Assert.Equal(100, Assert.IsType<LegacyTest_Sleep>(Assert.Single(script.Script)).Time);
        }

        [Fact]
        public void ReadFailsForUnopenableUnclosedOrScriptlessFiles()
        {
            var script = new LegacyTestScript();
            // The same instance is reused for each case, and each one sees a single error. So
            // Errors is cleared at the start of every Read.
            Assert.False(script.Read("relative.rig"));
            Assert.Equal(LegacyTestScript.ErrorType.FailedToOpenFile, Assert.Single(script.Errors).Type);

            // A script block with no end, and an end with no start, both count as processing
            // failures.
            Assert.False(script.Read(write("open.rig", "Start Script", "Sleep, 1")));
            Assert.Equal(LegacyTestScript.ErrorType.FailedToProcessFile, Assert.Single(script.Errors).Type);

            Assert.False(script.Read(write("stray.rig", "Sleep, 1", "End Script")));
            Assert.Equal(LegacyTestScript.ErrorType.FailedToProcessFile, Assert.Single(script.Errors).Type);

            // A file with no script block fails without recording any error and leaves no command
            // definitions.
            Assert.False(script.Read(write("noscript.rig", "Start Header", "Title, x", "End Header")));
            Assert.Empty(script.Errors);
            Assert.Null(script.ScriptCommandDefinitions);
        }

        [Fact]
        public void FolderScriptsAreReadAndCountedByCommand()
        {
            // notes.txt is not read, so only the two .rig files count. Their total of 3 comes from
            // a.rig alone: b.rig's SLEEP lacks its parameter and its unknown command is dropped.
            write("a.rig", "Start Script", "Sleep, 10", "Beep, 2", "sleep, 20", "End Script");
            write("b.rig", "Start Script", "SLEEP", "NoSuchCommand", "End Script");
            write("notes.txt", "Start Script", "Sleep, 1", "End Script");

            var scripts = LegacyTestScript.ReadAllScriptsInFolder(m_folder);
            Assert.Equal(2, scripts.Count);
            Assert.Equal(3, scripts.Sum(s => s.Script.Count));

            // The histogram text is one "NAME<tab>count" line per command, parsed here into a
            // dictionary keyed by the upper-case name.
            var counts = LegacyTestScript.BuildCommandFrequencyHistogram(m_folder)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split('\t'))
                .ToDictionary(p => p[0], p => int.Parse(p[1]));
            // Every LegacyTestCommandId has a line, even one with a count of zero.
            Assert.Equal(Enum.GetNames(typeof(LegacyTestCommandId)).Length, counts.Count);
            // Lines are counted by name even when their parameters are wrong.
            Assert.Equal(3, counts["SLEEP"]);
            Assert.Equal(1, counts["BEEP"]);
            Assert.Equal(0, counts["TELLUSER"]);
        }
    }
}
