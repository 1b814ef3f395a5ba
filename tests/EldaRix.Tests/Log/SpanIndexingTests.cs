/*
 * Builds folders of SD-logger files with LoggerFiles and runs Type3DiskLoggerSpanLoaderTask over
 * them; the task groups the files into one span per session. Each test writes its files first,
 * starts the task through RunToEnd, and then inspects CurrentResult, NumberOfFilesIndexed, Spans
 * and the LoadComplete event once the task has stopped. SessionStart, Channels, the frames,
 * WriteTwoSessions and RunToEnd are internal static, so other test classes in the assembly can
 * build the same card layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using EldaRix.Logging.Onboard;
using Xunit;

namespace EldaRix.Tests.Log
{
    public class SpanIndexingTests
    {
        internal static readonly DateTime SessionStart = new DateTime(2019, 12, 5, 10, 0, 0);

        /// <summary>
        /// Channel ORs its first three arguments into one byte, so each value must stay inside its
        /// own bit field. Here 0x40 sets only type bits and 0x04 only mode bits.
        /// </summary>
        internal static readonly byte[][] Channels = new byte[][]
        {
            // The sample template's RPM (16-bit, every 100 ms), TPS (8-bit mean, every 200 ms)
            // and STATUS (8-bit, every 200 ms), all in RAM segment 0.
            LoggerFiles.Channel(0x40, 0x00, 0, 0x1000, 8),
            LoggerFiles.Channel(0x00, 0x04, 0, 0x1002, 9),
            LoggerFiles.Channel(0x00, 0x00, 0, 0x100C, 9),
        };

        internal static readonly byte[] Even1 = new byte[] { 0x5A, 0xE8, 0x03, 0x50, 0x02, 0x66 };  // 1000, 80, 2
        internal static readonly byte[] Odd1 = new byte[] { 0xA5, 0xD0, 0x07, 0x66 };              // 2000
        internal static readonly byte[] Even2 = new byte[] { 0x5A, 0xB8, 0x0B, 0x5A, 0x01, 0x66 };  // 3000, 90, 1

        /// <summary>
        /// Session 7 in files 0x10-0x12 (ten minutes apart), session 8 in file 0x13 an hour on.
        /// Frames alternate: even ones carry all three channels (and a pad), odd ones RPM and a
        /// pad. File 0x11 begins with an event frame, which the report shows as a suspend/resume
        /// row.
        /// </summary>
        internal static void WriteTwoSessions(string folder)
        {
            // File 0x10 opens session 7 with start event 1 and session index 0. The later files of
            // the session carry start event 5 and indexes 1 and 2, and session 8 starts again at
            // index 0.
            LoggerFiles.Write(folder, 0x10, 7, 0, SessionStart, 1, Channels, Even1, Odd1, Even2);
            LoggerFiles.Write(folder, 0x11, 7, 1, SessionStart.AddMinutes(10), 5, Channels,
                LoggerFiles.EventFrame(SessionStart.AddMinutes(10).AddSeconds(30)), Even1, Odd1);
            LoggerFiles.Write(folder, 0x12, 7, 2, SessionStart.AddMinutes(20), 5, Channels, Even2, Odd1, Even1);
            LoggerFiles.Write(folder, 0x13, 8, 0, SessionStart.AddHours(1), 1, Channels, Even1);
        }

        /// <summary>
        /// Polls IsAlive every 10 ms for at most 30 seconds, then requires the task to have
        /// stopped. A task that never finishes fails the test instead of hanging it.
        /// </summary>
        internal static void RunToEnd(Type3DiskLoggerTaskBase task)
        {
            Assert.True(task.Start());
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (task.IsAlive && DateTime.Now < limit)
            {
                Thread.Sleep(10);
            }
            Assert.False(task.IsAlive);
        }

        [Fact]
        public void IndexingAFolderGivesOneSpanPerSession()
        {
            string folder = LoggerFiles.NewFolder();
            WriteTwoSessions(folder);

            Type3DiskLoggerSpanLoaderTask task = new Type3DiskLoggerSpanLoaderTask(folder, false);
            RunToEnd(task);

            Assert.Equal(Type3DiskLoggerSpanLoaderTask.Result.Success, task.CurrentResult);
            // All four files count, including the one file of session 8.
            Assert.Equal(4u, task.NumberOfFilesIndexed);
            Type3LoggerSpan[] spans = task.Spans.ToArray();
            // Spans come out in session order, session 7 first.
            Assert.Equal(2, spans.Length);

            Assert.Equal(7u, spans[0].Session);
            Assert.Equal(0x10u, spans[0].StartFile);
            Assert.Equal(0x12u, spans[0].EndFile);
            Assert.Equal(3u, spans[0].NumberFiles);
            Assert.Equal(SessionStart, spans[0].StartDateTime);
            // Three files started at 0, 10 and 20 minutes give exactly 30 minutes, while session
            // 8's single file gives zero.
            Assert.Equal(TimeSpan.FromMinutes(30), spans[0].EstimatedDuration);
            // The name joins the start date-time as yyyyMMdd-HHmmss, the session number and the
            // text for start event 1, which file 0x10 carries.
            Assert.Equal("20191205-100000-S7-Software Reset.csv", spans[0].BaseFilename);

            Assert.Equal(8u, spans[1].Session);
            Assert.Equal(0x13u, spans[1].StartFile);
            Assert.Equal(1u, spans[1].NumberFiles);
            Assert.Equal(SessionStart.AddHours(1), spans[1].StartDateTime);
            Assert.Equal(TimeSpan.Zero, spans[1].EstimatedDuration);
        }

        [Fact]
        public void AFileThatIsNotALoggerFileIsSkipped()
        {
            string folder = LoggerFiles.NewFolder();
            LoggerFiles.Write(folder, 0x13, 8, 0, SessionStart, 1, Channels, Even1);
            // The name fits the logger pattern of eight hex digits, but the file has no logger
            // header. It must be passed over rather than fail the scan.
            File.WriteAllText(Path.Combine(folder, "00000014.raw"), "not a logger file");
            // A name that is not hex is skipped too. Neither this file nor the one above counts
            // toward NumberOfFilesIndexed.
            File.WriteAllText(Path.Combine(folder, "notes.raw"), "not a logger file either");

            Type3DiskLoggerSpanLoaderTask task = new Type3DiskLoggerSpanLoaderTask(folder, false);
            RunToEnd(task);

            Assert.Equal(Type3DiskLoggerSpanLoaderTask.Result.Success, task.CurrentResult);
            Assert.Single(task.Spans);
            Assert.Equal(0x13u, task.Spans.First.Value.StartFile);
            Assert.Equal(1u, task.NumberOfFilesIndexed);
        }

        /// <summary>
        /// A folder with no logger files still completes, with no sessions, so the program is
        /// told the scan has ended.
        /// </summary>
        [Fact]
        public void AnEmptyFolderCompletesWithNoSpans()
        {
            string folder = LoggerFiles.NewFolder();
            Type3DiskLoggerSpanLoaderTask task = new Type3DiskLoggerSpanLoaderTask(folder, false);
            bool completed = false;
            // The handler is subscribed before Start, because the task can finish and raise the
            // event as soon as it is running.
            task.LoadComplete += () => completed = true;
            RunToEnd(task);

            Assert.True(completed);
            Assert.Equal(Type3DiskLoggerSpanLoaderTask.Result.Success, task.CurrentResult);
            Assert.Empty(task.Spans);
        }
    }
}
