/*
 * Checks the script actions that analyse logged SD-logger data. Most tests write an XML script
 * with HostProcedure.WriteScript, put a CSV report beside it, substitute the CSV path into the
 * script, run it and read each item's status. One test reads sessions from a TestECUSystem device
 * instead of a CSV. Two tests call the analysis classes directly: NumberChannel classifies a
 * waveform from its values, and LoggerAnalysisNumberTimeline parses session seconds under a German
 * culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using EldaRix.Devices.Stub;
using EldaRix.EC3;
using EldaRix.Logging.Onboard;
using EldaRix.Test;
using EldaRix.Test.Equipment;
using EldaRix.Test.Script;
using EldaRix.Tests.IO;
using Xunit;

namespace EldaRix.Tests.Script
{
    public class LoggedDataTests
    {
        /// <summary>
        /// The expected values follow the four rows WriteSessionCsv writes, at 0, 0.125, 0.25 and
        /// 5.25 s. They give the first row's time, a 5.25 s span inside 5.2 to 5.3, four rows, one
        /// suspend event, and a longest gap of 5000 ms between 0.25 and 5.25 s. The timebase is
        /// RTC, so FIRST is a clock time rather than a session offset.
        /// </summary>
        private const string AnalysisScript = @"<?xml version=""1.0""?>
<testScript key=""RIG8"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""FIRST"" />
        <item key=""DURATION"" />
        <item key=""ROWS"" />
        <item key=""GAPS"" />
        <item key=""LONGEST"" />
      </items>
    </group>
  </groups>
  <actions>
    <openLoggedDataSet loggertype=""Type3"" timebase=""RTC"">
      <CSVFiles>
        <File>$CSV$</File>
      </CSVFiles>
    </openLoggedDataSet>
    <selectLoggedDataSessionOffset offset=""0"" />
    <selectTest key=""FIRST"" />
    <getLoggerRTCFirstDateTime />
    <testTextValue value=""2020-03-04 10:00:00.000"" />
    <selectTest key=""DURATION"" />
    <getLoggerTimelineDurationSeconds />
    <testRange min=""5.2"" max=""5.3"" />
    <selectTest key=""ROWS"" />
    <getLoggerTimelineDataRowCount />
    <testDecimalValue value=""4"" />
    <selectTest key=""GAPS"" />
    <getLoggerTimelineNumberSuspendResumeEvents />
    <testDecimalValue value=""1"" />
    <selectTest key=""LONGEST"" />
    <getLoggerTimelineMaxIntervalMilliseconds />
    <testDecimalMargin ideal=""5000"" margin=""0"" />
  </actions>
</testScript>";

        /// <summary>
        /// The CSV report of one SD-logger session, written by the logger's own report generator
        /// with its default settings, as the SD-card upload of a test rig writes it.
        /// </summary>
        private static void WriteSessionCsv(string path)
        {
            // The generator writes to path itself. BeginWrite must succeed before any row or event
            // is added, and EndWriting comes last.
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(new Type3LoggerReportSettings(), null, path);
            Assert.True(generator.BeginWrite(new Type3LoggerFileHeader(1), new Ec3Document()));

            DateTime start = new DateTime(2020, 3, 4, 10, 0, 0);
            generator.WriteRow(start, 0x100000200);
            generator.WriteRow(start.AddMilliseconds(125), 0x100000210);
            generator.WriteRow(start.AddMilliseconds(250), 0x100000220);
            // The event sits between the third and fourth rows, so the next row follows 5 s later.
            // GAPS counts the event, and LONGEST measures that 5000 ms step.
            generator.WriteEvent("SUSPEND", false);
            generator.WriteRow(start.AddMilliseconds(5250), 0x100000230);
            generator.EndWriting();
        }

        [Fact]
        public void TheAnalysisActionsReadTheLoggersCsvReport()
        {
            string path;
            string folder = HostProcedure.WriteScript(AnalysisScript, out path);
            string csv = Path.Combine(folder, "session.csv");
            WriteSessionCsv(csv);
            // The CSV path exists only once WriteScript has made the folder, so the script is
            // written twice: first with the $CSV$ marker, then with the marker replaced.
            File.WriteAllText(path, AnalysisScript.Replace("$CSV$", csv));

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            Assert.Equal("2020-03-04 10:00:00.000", procedure.GetTest("FIRST").ActualResultText);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("FIRST").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("DURATION").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("ROWS").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("GAPS").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("LONGEST").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.Status);
        }

        /// <summary>
        /// A whole-number channel from 0 to 3, fed its logged values one by one.
        /// </summary>
        private class NumberChannel : LoggerAnalysisNumberChannel
        {
            /// <summary>
            /// 0 and 3 set the channel's range. The sawtooth case relies on it, because its values
            /// wrap from 3 back to 0.
            /// </summary>
            public NumberChannel() : base(null, "SPEED", "Speed", Ec3DataFormat.Decimal, 0, 3, null, null) { }

            public LoggerAnalysisWaveform Feed(params string[] values)
            {
                // analyseValue is given one text value at a time, as a CSV column supplies them,
                // and Waveform is read only after the last value.
                foreach (string value in values) analyseValue(value);
                return Waveform;
            }
        }

        [Fact]
        public void AChannelsWaveformIsFoundFromItsSteps()
        {
            Assert.Equal(LoggerAnalysisWaveform.Constant, new NumberChannel().Feed("2", "2", "2"));
            Assert.Equal(LoggerAnalysisWaveform.LinearRampUp, new NumberChannel().Feed("0", "1", "2"));
            // Rising by one to the top of the range and then dropping to 0 counts as a sawtooth,
            // not a ramp.
            Assert.Equal(LoggerAnalysisWaveform.LinearSawtoothUp, new NumberChannel().Feed("1", "2", "3", "0", "1", "2"));
            // Rising and then falling matches neither a ramp nor a sawtooth, so the result is
            // Unknown.
            Assert.Equal(LoggerAnalysisWaveform.Unknown, new NumberChannel().Feed("0", "1", "2", "1", "0"));
        }

        [Fact]
        public void SessionSecondsAreReadWithADotDecimalWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // In de-DE the decimal separator is a comma, so parsing with the current culture
                // would not read 0.125 as a fraction.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                LoggerAnalysisNumberTimeline timeline = new LoggerAnalysisNumberTimeline(null);
                timeline.Analyse(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("0.125,0x200,1\r\n5.25,0x210,2\r\n"))), null);

                // Duration runs from the first row to the last: 5.25 - 0.125 = 5.125 s.
                Assert.Equal(5.125, timeline.Duration.TotalSeconds, 6);
                // Times count from the first row's 0.125 s, so 1.125 - 0.125 gives 1 s.
                Assert.Equal(TimeSpan.FromSeconds(1), timeline.GetTimeFromStart("1.125"));
            }
            finally
            {
                // The culture belongs to the test's thread, so it is restored here even when an
                // assertion throws.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadingAllSessionsFromTheSDCardReadsTheMostRecentOne()
        {
            string path;
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG12"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""ROWS"" />
      </items>
    </group>
  </groups>
  <actions>
    <selectTest key=""ROWS"" />
    <loadLoggerAllSessionData dev=""ECU"" />
    <getLoggerTimelineDataRowCount />
    <testDecimalValue value=""2"" />
  </actions>
</testScript>", out path);
            // The same template goes both to Connect and to the device's Template property.
            Ec3Document template = Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2"));
            LoggingECUStandIn ecu = OnlineLoggerTests.NewECU(OnlineLoggerTests.WriteDisk());
            TestECUSystem device = new TestECUSystem("ECU") { System = OnlineLoggerTests.Connect(ecu, template).ECU, Template = template };
            HostProcedure procedure = new HostProcedure(path, folder);
            // The device joins when a test is selected. This script selects only one test, so the
            // device is added once.
            procedure.TestSelected += delegate (TestItem item) { procedure.Equipment.AddLast(device); };

            // The card holds sessions 7 and 8; session 8, in one file of two rows, is read.
            Assert.True(procedure.Run());
            // Both sessions on the card are listed on the device, even though only one is read
            // into the timeline.
            Assert.Equal(2, device.SDLogSpans.Count);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("ROWS").Status);
        }

        [Fact]
        public void WithoutASelectedSessionTheAnalysisAborts()
        {
            string path;
            // With the session offset removed, the script still opens the data set but has no
            // session to analyse.
            string folder = HostProcedure.WriteScript(AnalysisScript.Replace(@"<selectLoggedDataSessionOffset offset=""0"" />", ""), out path);

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            Assert.Equal(TestFunctionStatus.Aborted, procedure.Status);
            // FIRST is Pending, whereas a never-selected item stays None, which shows that FIRST
            // was selected before the run aborted.
            Assert.Equal(TestFunctionStatus.Pending, procedure.GetTest("FIRST").Status);
        }

        [Fact]
        public void ASessionWithNoRowsHasAZeroDuration()
        {
            string path;
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG10"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""DURATION"" />
        <item key=""ROWS"" />
      </items>
    </group>
  </groups>
  <actions>
    <openLoggedDataSet loggertype=""Type3"" timebase=""SessionTime"">
      <CSVFiles>
        <File>$CSV$</File>
      </CSVFiles>
    </openLoggedDataSet>
    <selectLoggedDataSessionOffset offset=""0"" />
    <selectTest key=""DURATION"" />
    <getLoggerTimelineDurationSeconds />
    <testRange min=""0"" max=""0"" />
    <selectTest key=""ROWS"" />
    <getLoggerTimelineDataRowCount />
    <testDecimalValue value=""0"" />
  </actions>
</testScript>", out path);
            string csv = Path.Combine(folder, "empty.csv");
            // The file holds only a header line: column names and no data rows.
            File.WriteAllText(csv, "Time (s),Address\r\n");
            // Reads back the script that WriteScript saved and swaps the marker for the CSV path,
            // which is known only now.
            File.WriteAllText(path, File.ReadAllText(path).Replace("$CSV$", csv));

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            // With no rows the duration comes out as 0, which falls inside the range of 0 to 0.
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("DURATION").Status);
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("ROWS").Status);
        }
    }
}
