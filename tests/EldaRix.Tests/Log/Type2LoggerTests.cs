/*
 * Builds a one-sector Type2 logger image from the frame byte arrays of the Type3 tests, then
 * decodes it with Type2DataLogger. One test writes it to a CSV report. The others turn it into a
 * RecordedDataSet that is saved as a package, reopened and replayed through VirtualECUPlayer.
 * Create must succeed before a report or data set is written. The CSV counts time from the session
 * start, while the replay counts from power-on, so the two differ by the 1000 ms start offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EldaRix.Compression;
using EldaRix.EC3;
using EldaRix.Logging;
using EldaRix.Logging.Onboard;
using EldaRix.VirtualECUManagement;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class Type2LoggerTests
    {
        /// <summary>
        /// A one-sector (64 KiB) Type2 logger image: a used sector of session 0 that started
        /// 1000 ms after power-on, logging the sample template's RPM every 100 ms and TPS and
        /// STATUS every 200 ms; frames as in the Type3 files, with an extended resume record
        /// (0x88, tick, ms, pad) part-way.
        /// </summary>
        internal static string WriteImage(string folder)
        {
            // Every byte not set below stays 0xFF, including the rest of the sector after the
            // frame stream.
            byte[] image = new byte[65536];
            for (int i = 0; i < image.Length; i++)
            {
                image[i] = 0xFF;
            }
            new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }.CopyTo(image, 0);   // used, session 0, sector 0
            BitConverter.GetBytes(1000u).CopyTo(image, 6);                        // start offset (ms)
            new byte[] { 0, 0, 0, 0, 0, 0, 0 }.CopyTo(image, 10);                 // GPS week, time of week, base date
            new byte[] { 0, 0, 0, 0 }.CopyTo(image, 30);                          // vehicle and engine id
            new byte[] { 0x40, 0x00, 0x10, 8, 0x00, 0x02, 0x10, 9, 0x00, 0x0C, 0x10, 9 }.CopyTo(image, 256);

            List<byte> stream = new List<byte>();
            // This order produces the rows at 0, 100 and 200 ms, the resume, and then one more
            // frame.
            stream.AddRange(SpanIndexingTests.Even1);
            stream.AddRange(SpanIndexingTests.Odd1);
            stream.AddRange(SpanIndexingTests.Even2);
            stream.AddRange(new byte[] { 0x88, 0x10, 0x27, 0x00, 0x00, 0x00, 0x00, 0x66 });   // resume at 10000 ms
            stream.AddRange(SpanIndexingTests.Even2);
            // The frame stream starts at byte 512, which is why the first Frame Address reads h
            // 00000200.
            stream.ToArray().CopyTo(image, 512);

            string path = Path.Combine(folder, "logger.raw");
            File.WriteAllBytes(path, image);
            return path;
        }

        [Fact]
        public void ARawImageGivesItsCsvReport()
        {
            string folder = LoggerFiles.NewFolder();
            string path = WriteImage(folder);
            Ec3Document template = Ec3Document.FromEC2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "EC", "940BC05A.ec2"));

            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(path, template, 4, 0, 10));
            LinkedList<string> files;
            // Mark mode writes the SUSPEND/RESUME line, and the SessionTime timebase counts from
            // the session's start.
            logger.WriteCSVReportFiles(folder, "log", "csv", false, DataLoggerReportSuspendResumeMode.Mark, false,
                RecordedTimebaseUnit.Milliseconds, DataLoggerTimebase.SessionTime, out files);

            // One file is written per session. The header's session 0 is named Session 1.
            Assert.Equal(new string[] { Path.Combine(folder, "log-Session 1.csv") }, files.ToArray());
            string[] lines = File.ReadAllLines(files.First.Value);
            Assert.StartsWith("Session 1, Logger Device Id , Serial Number , File Generated ", lines[0]);
            // The column line is at index 3, and rows start at index 5.
            Assert.Equal("Time (ms),Frame Address,Engine Speed rpm,Throttle Position %,Engine Status,Calc. GPS Week#, Calc. GPS Time of Week, Vehicle Id#, Engine Id#", lines[3]);
            // The frame after the resume is at 9000 ms: the resume record's 10000 ms since
            // power-on minus the 1000 ms start offset. Time of Week gives the same times in
            // seconds, 0.1, 0.2 and 9.
            Assert.Equal(new string[]
            {
                "0, h 00000200,1000,31.4,Running,0, 0, 0, 0",
                "100, h 00000206,2000,31.4,Running,0, 0.1, 0, 0",
                "200, h 0000020A,3000,35.3,Cranking,0, 0.2, 0, 0",
                "SUSPEND/RESUME",
                "9000, h 00000218,3000,35.3,Cranking,0, 9, 0, 0",
            }, lines.Skip(5).ToArray());
        }

        /// <summary>
        /// A replay set to a time between two frames of a span shows the frame at or before that
        /// time, not no data.
        /// </summary>
        [Fact]
        public void AReplayBetweenTwoFramesShowsTheEarlierFrame()
        {
            string folder = LoggerFiles.NewFolder();
            string path = WriteImage(folder);
            Ec3Document template = Ec3Document.FromEC2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "EC", "940BC05A.ec2"));
            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(path, template, 4, 0, 10));
            RecordedTimeline timeline = logger.WriteDataSet(template, RecordedTimebaseUnit.Milliseconds).AllTimelines.First.Value;

            // The first span's frames are at 0, 100 and 200 ms.
            Assert.Equal(100u, timeline.Spans[0].GetFrameForDataSpanTick(150).Time);
            // A tick of 250 lies after the last frame at 200, and that frame is still the one
            // returned.
            Assert.Equal(200u, timeline.Spans[0].GetFrameForDataSpanTick(250).Time);

            VirtualECUPlayer player = new VirtualECUPlayer(timeline);
            // 1150 ms from power-on is 150 ms into the first span, which starts at 1000. The frame
            // in force is the one at 1100, index 1.
            player.CurrentTime = 1150;
            Assert.True(player.HasData);
            Assert.Equal(1, player.CurrentFrameIndex);
        }

        /// <summary>
        /// Renders each span as its start action, its start tick offset and its frames' times with
        /// their integer event values, joined with " | ". Only RecordedIntegerEvent values are
        /// included, so the comparison that uses this ignores other event kinds.
        /// </summary>
        private static string describe(RecordedTimeline timeline)
        {
            return string.Join(" | ", timeline.Spans.Select(span => span.StartAction + "@" + span.StartTimeTickOffset + ": " +
                string.Join(" ", span.Frames.Select(frame => frame.Time + "=" +
                    string.Join("/", frame.ChannelDataEvents.OfType<RecordedIntegerEvent>().Select(e => e.Data))))));
        }

        [Fact]
        public void ARecordedDataSetOfARawImageSavesLoadsAndReplays()
        {
            string folder = LoggerFiles.NewFolder();
            string path = WriteImage(folder);
            Ec3Document template = Ec3Document.FromEC2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "EC", "940BC05A.ec2"));
            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(path, template, 4, 0, 10));

            RecordedDataSet written = logger.WriteDataSet(template, RecordedTimebaseUnit.Milliseconds);
            string package = Path.Combine(folder, "log.rec");
            // The application name and version passed here become the package's stamp.
            Assert.True(PackedFile.SaveAll(written, package, "EldaRix.Tests", "1"));

            RecordedDataSet read = RecordedDataSet.Open(package);
            RecordedTimeline timeline = read.AllTimelines.First.Value;
            // Both calls must succeed before the reopened timeline's spans and frames are
            // compared.
            Assert.True(timeline.SynchroniseWithTemplate(template));
            Assert.True(timeline.LoadAll());

            Assert.Equal(describe(written.AllTimelines.First.Value), describe(timeline));

            VirtualECUPlayer player = new VirtualECUPlayer(timeline);
            string debugpath = Path.Combine(folder, "replay.csv");
            StreamWriter debug = player.OpenDebugFile(debugpath);
            // The do-while loops write each span's current frame before advancing, so the first
            // frame of every span is included. The inner loop walks the frames and the outer loop
            // moves to the next span.
            do
            {
                do
                {
                    player.WriteDebugData(debug);
                }
                while (player.NextFrame());
            }
            while (player.NextSpan());
            player.CloseDebugFile(debug);

            // Replayed times are ms from power-on: each frame's time counts from its span's start.
            Assert.Equal(new string[]
            {
                "1000,1000,31.4,Running",
                "1100,2000,31.4,Running",
                "1200,3000,35.3,Cranking",
                "10000,3000,35.3,Cranking",
            }, File.ReadAllLines(debugpath).Skip(2).ToArray());
        }
    }
}
