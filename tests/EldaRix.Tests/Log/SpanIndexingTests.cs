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

        internal static readonly byte[][] Channels = new byte[][]
        {
            // 16-bit instant at 0:0x1234 every 100 ms, 8-bit mean at 1:0x0042 every 200 ms.
            LoggerFiles.Channel(0x40, 0x00, 0, 0x1234, 8),
            LoggerFiles.Channel(0x00, 0x04, 1, 0x0042, 9),
        };

        /// <summary>
        /// Session 7 in files 0x10-0x12 (ten minutes apart), session 8 in file 0x13 an hour on.
        /// Frames alternate: even ones carry both channels, odd ones the 100 ms channel and a pad.
        /// File 0x11 begins with an event frame, which the report shows as a suspend/resume row.
        /// </summary>
        internal static void WriteTwoSessions(string folder)
        {
            byte[] even1 = new byte[] { 0x5A, 0xE8, 0x03, 0x50 };   // 1000, 80
            byte[] odd1 = new byte[] { 0xA5, 0xD0, 0x07, 0x66 };    // 2000
            byte[] even2 = new byte[] { 0x5A, 0xB8, 0x0B, 0x5A };   // 3000, 90

            LoggerFiles.Write(folder, 0x10, 7, 0, SessionStart, 1, Channels, even1, odd1, even2);
            LoggerFiles.Write(folder, 0x11, 7, 1, SessionStart.AddMinutes(10), 5, Channels,
                LoggerFiles.EventFrame(SessionStart.AddMinutes(10).AddSeconds(30)), even1, odd1);
            LoggerFiles.Write(folder, 0x12, 7, 2, SessionStart.AddMinutes(20), 5, Channels, even2, odd1, even1);
            LoggerFiles.Write(folder, 0x13, 8, 0, SessionStart.AddHours(1), 1, Channels, even1);
        }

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
            Assert.Equal(4u, task.NumberOfFilesIndexed);
            Type3LoggerSpan[] spans = task.Spans.ToArray();
            Assert.Equal(2, spans.Length);

            Assert.Equal(7u, spans[0].Session);
            Assert.Equal(0x10u, spans[0].StartFile);
            Assert.Equal(0x12u, spans[0].EndFile);
            Assert.Equal(3u, spans[0].NumberFiles);
            Assert.Equal(SessionStart, spans[0].StartDateTime);
            Assert.Equal(TimeSpan.FromMinutes(30), spans[0].EstimatedDuration);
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
            LoggerFiles.Write(folder, 0x13, 8, 0, SessionStart, 1, Channels, new byte[] { 0x5A, 0x01, 0x00, 0x02 });
            File.WriteAllText(Path.Combine(folder, "00000014.raw"), "not a logger file");
            File.WriteAllText(Path.Combine(folder, "notes.raw"), "not a logger file either");

            Type3DiskLoggerSpanLoaderTask task = new Type3DiskLoggerSpanLoaderTask(folder, false);
            RunToEnd(task);

            Assert.Equal(Type3DiskLoggerSpanLoaderTask.Result.Success, task.CurrentResult);
            Assert.Single(task.Spans);
            Assert.Equal(0x13u, task.Spans.First.Value.StartFile);
            Assert.Equal(1u, task.NumberOfFilesIndexed);
        }
    }
}
