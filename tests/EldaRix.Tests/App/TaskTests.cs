using System;
using System.IO;
using System.Linq;
using EldaRix.App.Tasks;
using EldaRix.Compression;
using EldaRix.Devices.Stub;
using EldaRix.EC3;
using EldaRix.Logging.Onboard;
using EldaRix.Tests.IO;
using EldaRix.VirtualECUManagement;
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

        /// <summary>
        /// The fast disk-logger load brings the chosen range of logger files from the ECU over
        /// the CAN capture into the output folder, one XXXXXXXX.raw per file.
        /// </summary>
        [Fact]
        public void FastDiskLoggerLoadDownloadsTheFileRange()
        {
            var host = new TestHost(m_root);
            string disk = OnlineLoggerTests.WriteDisk();
            LoggingECUStandIn ecu = OnlineLoggerTests.NewECU(disk);
            VirtualECUDevice vecu = OnlineLoggerTests.Connect(ecu, new Ec3Document());
            string output = Path.Combine(m_root, "raw");

            var task = new FastDiskLoggerLoadDataOverCANTask(vecu);
            task.CANCaptureId = ecu.StreamId;
            task.SetupLoad(1, 2, output);
            task.Run();

            Assert.Equal(ECUCommunicationsTask.Status.Success, task.Result);
            Assert.Equal(2 * 65536.0, host.Dialogs[0].MaximumProgressValue);
            Assert.Equal(new[] { "00000001.raw", "00000002.raw" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            for (int n = 1; n <= 2; n++)
            {
                string name = string.Format("{0:X8}.raw", n);
                Assert.Equal(File.ReadAllBytes(Path.Combine(disk, name)), File.ReadAllBytes(Path.Combine(output, name)));
            }
        }
    }
}
