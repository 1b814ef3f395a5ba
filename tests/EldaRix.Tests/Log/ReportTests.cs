/*
 * These tests index logger files on disk into spans, decode a span through
 * Type3DiskLoggerDataLoaderTask into a Type3CSVReportGenerator, and check the CSV text that comes
 * out. Each report has a title line, a blank line, the column line and another blank line, and its
 * data rows start at index 4. The helpers offsetrow and columnline drive a generator directly:
 * BeginWrite first, then any WriteRow calls, then EndWriting, and then the file is read back.
 * Input files come from LoggerFiles and SpanIndexingTests, and the template comes from the Data
 * folder beside the test binaries.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using EldaRix.Compression;
using EldaRix.EC3;
using EldaRix.Logging.Onboard;
using EldaRix.Profiles;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class ReportTests
    {
        /// <summary>
        /// Test data is resolved against the test assembly's base directory, so the Data folder
        /// must be copied to the output. For example, datafile("EC", "940BC05A.ec2") gives
        /// &lt;base&gt;/Data/EC/940BC05A.ec2.
        /// </summary>
        private static string datafile(string folder, string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", folder, name);
        }

        /// <summary>
        /// A report generator that splits its parts after a few rows instead of the spreadsheet
        /// limits the settings offer.
        /// </summary>
        private class SmallPartGenerator : Type3CSVReportGenerator
        {
            /// <summary>
            /// A null profile is passed. The third case in
            /// AUserProfileThatDeniesAChannelRemovesItsColumn shows that a null profile keeps every
            /// channel column.
            /// </summary>
            public SmallPartGenerator(Type3LoggerReportSettings settings, string basepathname, int rowlimit)
                : base(settings, null, basepathname)
            {
                // The base-class field is set after the base constructor has run, so this value
                // replaces the base's limit. With 10, part 1 of the first session below ends with
                // ten lines: four header lines, five data rows and the SUSPEND/RESUME marker.
                m_rowlimit = rowlimit;
            }
        }

        [Fact]
        public void DecodingASessionWritesItsCsvReportInParts()
        {
            // The logger files and the reports go to separate fresh folders, so the output folder
            // holds only the report parts.
            string folder = LoggerFiles.NewFolder();
            string output = LoggerFiles.NewFolder();
            SpanIndexingTests.WriteTwoSessions(folder);
            // False here scans the folder itself. The SD-card test passes true, and there the
            // session files sit in a LOG0001 subfolder.
            Type3DiskLoggerSpanLoaderTask indexer = new Type3DiskLoggerSpanLoaderTask(folder, false);
            SpanIndexingTests.RunToEnd(indexer);
            // The first span is the session starting 10:00:00, and its BaseFilename becomes the
            // report name "20191205-100000-S7-Software Reset".
            Type3LoggerSpan span = indexer.Spans.First.Value;
            Ec3Document template = Ec3Document.FromEC2(datafile("EC", "940BC05A.ec2"));

            Type3LoggerReportSettings settings = new Type3LoggerReportSettings();
            // The generator appends ".csv" to this base path for part 1 and "-Part 2.csv" for the
            // next part.
            Type3CSVReportGenerator generator = new SmallPartGenerator(settings, Path.Combine(output, span.BaseFilename), 10);
            ZRAWFile rawfiles = new ZRAWFile();
            // New must succeed first: it creates the WorkingFolder that the raw files are checked
            // in at the end.
            Assert.True(rawfiles.New());
            Type3DiskLoggerDataLoaderTask loader = new Type3DiskLoggerDataLoaderTask(folder, span.StartFile, span.NumberFiles,
                settings, template, null, generator, false, rawfiles);
            SpanIndexingTests.RunToEnd(loader);

            // Both results are needed: the task's overall result and the decoder's last state.
            Assert.Equal(Type3DiskLoggerDataLoaderTask.Result.Success, loader.CurrentResult);
            Assert.Equal(Type3LoggerData.DecodeResult.Done, loader.LastDecodeResult);
            // The ordinal sort puts "-Part 2.csv" before ".csv", because '-' (0x2D) sorts below
            // '.' (0x2E).
            Assert.Equal(new string[] { "20191205-100000-S7-Software Reset-Part 2.csv", "20191205-100000-S7-Software Reset.csv" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray());

            string[] part1 = File.ReadAllLines(Path.Combine(output, "20191205-100000-S7-Software Reset.csv"));
            Assert.StartsWith("ECU Software,TSW1,,Template,940BC05A.ec2,,Start Date/Time,", part1[0]);
            Assert.Contains(",,Start Event,SystemReset,,Session,7,,Revision,3,,Generated,", part1[0]);
            // The first span starts at file 16, which is 00000010.raw in hex.
            Assert.EndsWith(",,Start File,16", part1[0]);
            Assert.Equal("", part1[1]);
            Assert.Equal("Date-Time,Address,Engine Speed,Throttle Position (AVG),Engine Status", part1[2]);
            Assert.Equal("", part1[3]);
            // The rows run on across the suspend. After the marker, the times jump to 10:10:30 and
            // the addresses move from the 0x10 file's range to 0x110208.
            Assert.Equal(new string[]
            {
                "2019-12-05 10:00:00.000,0x000000100200,1000,31.4,Running",
                "2019-12-05 10:00:00.100,0x000000100206,2000,31.4,Running",
                "2019-12-05 10:00:00.200,0x00000010020A,3000,35.3,Cranking",
                "SUSPEND/RESUME",
                "2019-12-05 10:10:30.000,0x000000110208,1000,31.4,Running",
                "2019-12-05 10:10:30.100,0x00000011020E,2000,31.4,Running",
            }, part1.Skip(4).ToArray());

            string[] part2 = File.ReadAllLines(Path.Combine(output, "20191205-100000-S7-Software Reset-Part 2.csv"));
            // Every part repeats the column line, so each part can be read on its own.
            Assert.Equal(part1[2], part2[2]);
            // Part 2 carries the rows from 10:20:00 onward. The two empty lines at the end must be
            // there for the comparison to pass.
            Assert.Equal(new string[]
            {
                "2019-12-05 10:20:00.000,0x000000120200,3000,35.3,Cranking",
                "2019-12-05 10:20:00.100,0x000000120206,2000,35.3,Cranking",
                "2019-12-05 10:20:00.200,0x00000012020A,1000,31.4,Running",
                "",
                "",
            }, part2.Skip(4).ToArray());

            // The session's raw files are imported into the .zraw package the program saves.
            Assert.Equal(new string[] { "00000010.raw", "00000011.raw", "00000012.raw" },
                Directory.GetFiles(rawfiles.WorkingFolder, "*.raw").Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void AnSdCardFolderIsDecodedFromItsSubfolders()
        {
            string sdlog = LoggerFiles.NewFolder();
            string output = LoggerFiles.NewFolder();
            // The sessions are written one level down, in LOG0001, under the SD root that is
            // passed to the indexer.
            SpanIndexingTests.WriteTwoSessions(Directory.CreateDirectory(Path.Combine(sdlog, "LOG0001")).FullName);
            Type3DiskLoggerSpanLoaderTask indexer = new Type3DiskLoggerSpanLoaderTask(sdlog, true);
            SpanIndexingTests.RunToEnd(indexer);
            // The last span is the second session, S8 at 11:00:00.
            Type3LoggerSpan span = indexer.Spans.Last.Value;

            Type3LoggerReportSettings settings = new Type3LoggerReportSettings();
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(settings, null, Path.Combine(output, span.BaseFilename));
            // No ZRAWFile is given here, so this run builds no package.
            Type3DiskLoggerDataLoaderTask loader = new Type3DiskLoggerDataLoaderTask(sdlog, span.StartFile, span.NumberFiles,
                settings, Ec3Document.FromEC2(datafile("EC", "940BC05A.ec2")), null, generator, true, null);
            SpanIndexingTests.RunToEnd(loader);

            Assert.Equal(Type3DiskLoggerDataLoaderTask.Result.Success, loader.CurrentResult);
            // Index 4 is the first data row, after the four header lines.
            Assert.Equal("2019-12-05 11:00:00.000,0x000000130200,1000,31.4,Running",
                File.ReadAllLines(Path.Combine(output, "20191205-110000-S8-Software Reset.csv"))[4]);
        }

        [Fact]
        public void AUserProfileThatDeniesAChannelRemovesItsColumn()
        {
            string folder = LoggerFiles.NewFolder();
            // This writes one raw file, 0x13, for a single session. Its header is then read back
            // from the bytes on disk.
            string path = LoggerFiles.Write(folder, 0x13, 8, 0, SpanIndexingTests.SessionStart, 1, SpanIndexingTests.Channels, SpanIndexingTests.Even1);
            Type3LoggerFileHeader header = Type3LoggerFileHeader.FromBytes(path, 0x13);
            Ec3Document template = Ec3Document.FromEC2(datafile("EC", "940BC05A.ec2"));

            UserProfile xmlprofile = UserProfile.Open(datafile("Log", "profile.xml"));
            UserProfile legacyprofile = UserProfile.FromLegacyProfile(datafile("Log", "legacy-profile.txt"));

            // Each profile denies a different channel. The XML profile removes Throttle Position,
            // the legacy text profile removes Engine Status, and null removes nothing.
            Assert.Equal("Date-Time,Address,Engine Speed,Engine Status", columnline(xmlprofile, header, template, folder));
            Assert.Equal("Date-Time,Address,Engine Speed,Throttle Position (AVG)", columnline(legacyprofile, header, template, folder));
            Assert.Equal("Date-Time,Address,Engine Speed,Throttle Position (AVG),Engine Status", columnline(null, header, template, folder));
        }

        [Fact]
        public void WithoutADateColumnEachRowStartsWithItsAddressLikeTheTitle()
        {
            string folder = LoggerFiles.NewFolder();
            Type3LoggerFileHeader header = Type3LoggerFileHeader.FromBytes(
                LoggerFiles.Write(folder, 0x13, 8, 0, SpanIndexingTests.SessionStart, 1, SpanIndexingTests.Channels, SpanIndexingTests.Even1), 0x13);
            string path = Path.Combine(folder, "report.csv");
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(
                new Type3LoggerReportSettings { DateTimeType = Type3LoggerDateTimeReportType.None }, null, path);
            Assert.True(generator.BeginWrite(header, Ec3Document.FromEC2(datafile("EC", "940BC05A.ec2"))));
            // No channel values have been decoded for this row, so its three channel cells are
            // written empty after the address.
            generator.WriteRow(SpanIndexingTests.SessionStart, 0x130206);
            generator.EndWriting();

            string[] lines = File.ReadAllLines(path);
            Assert.Equal("Address,Engine Speed,Throttle Position (AVG),Engine Status", lines[2]);
            Assert.Equal("0x000000130206,,,", lines[4]);
        }

        /// <summary>
        /// Offset times: seconds are written with a point whatever the culture, so they stay one
        /// cell, and the hours of a time offset keep counting past midnight.
        /// </summary>
        [Fact]
        public void OffsetTimesStayOneCellAndKeepCountingPastMidnight()
        {
            string folder = LoggerFiles.NewFolder();
            // The session starts at 23:00, so a row 2.5 hours later falls on the next day.
            DateTime start = new DateTime(2019, 12, 5, 23, 0, 0);
            Type3LoggerFileHeader header = Type3LoggerFileHeader.FromBytes(
                LoggerFiles.Write(folder, 0x13, 8, 0, start, 1, SpanIndexingTests.Channels, SpanIndexingTests.Even1), 0x13);
            Ec3Document template = Ec3Document.FromEC2(datafile("EC", "940BC05A.ec2"));

            // The culture is restored in finally, so a failed assertion cannot leave de-DE set for
            // other tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // 1500 ms after the start is written as 1.5 even under de-DE, whose decimal
                // separator is a comma. A comma would split the value into two cells.
                Assert.Equal("1.5,0x000000130206,,,", offsetrow(Type3LoggerDateTimeReportType.SecondOffset, header, template, folder, start.AddMilliseconds(1500)));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // 23:00 plus 2.5 hours is written 25h : 30m, counted from the start day's midnight,
            // rather than wrapping to 01h.
            Assert.Equal("25h : 30m : 00.000s,0x000000130206,,,", offsetrow(Type3LoggerDateTimeReportType.TimeOffset, header, template, folder, start.AddHours(2.5)));
        }

        private static string offsetrow(Type3LoggerDateTimeReportType type, Type3LoggerFileHeader header, Ec3Document template, string folder, DateTime time)
        {
            string path = Path.Combine(folder, "report.csv");
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(new Type3LoggerReportSettings { DateTimeType = type }, null, path);
            Assert.True(generator.BeginWrite(header, template));
            generator.WriteRow(time, 0x130206);
            generator.EndWriting();
            return File.ReadAllLines(path)[4];
        }

        private static string columnline(UserProfile profile, Type3LoggerFileHeader header, Ec3Document template, string folder)
        {
            string path = Path.Combine(folder, "report.csv");
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(new Type3LoggerReportSettings(), profile, path);
            Assert.True(generator.BeginWrite(header, template));
            generator.EndWriting();
            return File.ReadAllLines(path)[2];
        }
    }
}
