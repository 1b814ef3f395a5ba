using System;
using System.IO;
using EldaRix.App.Tasks;
using EldaRix.Compression;
using EldaRix.Logging.Onboard;
using Xunit;

namespace EldaRix.Tests.App
{
    /// <summary>
    /// Progress tasks run as the program runs them: Run() opens the progress box through the
    /// host's GarriNex hook, which starts the task's worker thread and returns when it finishes.
    /// </summary>
    [Collection("GarriNex")]
    public class TaskTests : IDisposable
    {
        private readonly string m_root;

        public TaskTests()
        {
            m_root = Path.Combine(Path.GetTempPath(), "app-task-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void SavePackedFileTaskSavesTheZrawAndReportsSuccess()
        {
            var host = new TestHost(m_root);
            byte[] raw = new byte[65536];
            new Random(5).NextBytes(raw);
            string rawpath = Path.Combine(m_root, "00000020.raw");
            File.WriteAllBytes(rawpath, raw);

            var zraw = new ZRAWFile();
            Assert.True(zraw.New());
            Assert.True(zraw.ImportFile(rawpath));
            string path = Path.Combine(m_root, "capture.zraw");
            var task = new SavePackedFileTask<ZRAWFile>(zraw, path, "SDLogUtility", "R07", "Compressing raw file data...");
            task.Run();
            zraw.Close();

            Assert.True(task.Done);
            Assert.Single(host.Dialogs);
            Assert.Equal("Compressing raw file data...", host.Dialogs[0].InitialProgressMessage);
            ZRAWFile opened = PackedFile.Open<ZRAWFile>(path, true);
            Assert.NotNull(opened);
            Assert.Equal("SDLogUtility", opened.Stamp.Application);
            Assert.Equal(raw, File.ReadAllBytes(Path.Combine(opened.WorkingFolder, "00000020.raw")));
            opened.Close();
        }

        /// <summary>
        /// A package that was never opened cannot be saved: the task closes its progress box and
        /// reports the failure, and writes nothing.
        /// </summary>
        [Fact]
        public void SavePackedFileTaskReportsFailureWhenTheSaveFails()
        {
            var host = new TestHost(m_root);
            string path = Path.Combine(m_root, "unopened.zraw");
            var task = new SavePackedFileTask<ZRAWFile>(new ZRAWFile(), path, "SDLogUtility", "R07", "Compressing raw file data...");
            task.Run();

            Assert.False(task.Done);
            Assert.Equal("Compressing raw file data...", task.Message);
            Assert.Single(host.Dialogs);
            Assert.False(File.Exists(path));
        }
    }
}
