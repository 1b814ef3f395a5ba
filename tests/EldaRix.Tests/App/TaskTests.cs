using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EldaRix.App;
using EldaRix.App.Comms;
using EldaRix.App.Data;
using EldaRix.App.Settings;
using EldaRix.App.Tasks;
using EldaRix.Compression;
using EldaRix.Data;
using EldaRix.Devices.Stub;
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.Serial;
using EldaRix.Logging.Onboard;
using EldaRix.Tests.IO;
using EldaRix.Tests.Log;
using EldaRix.TextFile.IntelHex;
using EldaRix.VirtualECUManagement;
using Xunit;
using Status = EldaRix.App.Tasks.ECUCommunicationsTask.Status;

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

        /// <summary>
        /// The host, and the stand-in ECU connected with the sample template as the online logger
        /// tests connect it.
        /// </summary>
        private VirtualECUDevice connectsample(out LoggingECUStandIn ecu)
        {
            new TestHost(m_root);
            ecu = OnlineLoggerTests.NewECU(OnlineLoggerTests.WriteDisk());
            return OnlineLoggerTests.Connect(ecu, Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2")));
        }

        private static byte[] randombytes(int n, int seed)
        {
            byte[] data = new byte[n];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// The erase clears the logger and starts logging again: the ECU then reports logging
        /// with nothing used.
        /// </summary>
        [Fact]
        public void EraseECULoggedDataLeavesTheLoggerEmptyAndLogging()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);

            new EraseECULoggedDataTask(vecu, true).Run();

            byte status;
            uint used, address;
            Assert.Equal(SystemResult.Success, vecu.ECU.GetLoggingSystemStatus(out status, out used, out address));
            Assert.Equal(1, status);
            Assert.Equal(0u, used);
        }

        /// <summary>
        /// The code send erases the code area and writes the image, here one block running from
        /// segment 1 into segment 2.
        /// </summary>
        [Fact]
        public void SendCodeToECUErasesAndWritesTheCodeImage()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            byte[] code = randombytes(6000, 5);
            IntelHexDocument hex = new IntelHexDocument();
            hex.AddData(code, 1, 0xF000);

            SendCodeToECUTask task = new SendCodeToECUTask(vecu);
            Assert.True(task.AddCode(hex));
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            byte[] image = Enumerable.Repeat((byte)0xFF, ecu.Code.Length).ToArray();
            code.CopyTo(image, 0x1F000);
            Assert.Equal(image, ecu.Code);
        }

        /// <summary>
        /// A box file with code and data sends the code, then the data.
        /// </summary>
        [Fact]
        public void SendBoxFileToECUSendsItsCodeAndData()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            byte[] code = randombytes(3000, 5), data = randombytes(0x1000, 6);
            IntelHexDocument hex = new IntelHexDocument();
            hex.AddData(code, 0, 0x4000);
            Assert.True(hex.Write(Path.Combine(m_root, "940BC050.hex"), 32, false, false, false, true));
            File.WriteAllBytes(Path.Combine(m_root, "940BC050.bin"), data);
            BoxFile box = new BoxFile();
            box.HeaderInfo = new BoxFileHeaderInfo();
            box.HeaderInfo.CodeFileName = "940BC050.hex";
            box.HeaderInfo.DataFileName = "940BC050.bin";
            Assert.True(box.New());
            Assert.True(box.ImportFile(Path.Combine(m_root, "940BC050.hex"), "CODE"));
            Assert.True(box.ImportFile(Path.Combine(m_root, "940BC050.bin"), "DATA"));
            string path = Path.Combine(m_root, "update.box");
            Assert.True(PackedFile.SaveAll(box, path, "EldaRix.Tests", "1"));
            box.Close();
            // SaveAll stamps no variant, so the host permits the empty stamp.
            GarriNex.Core.BoxFileSettings.AddBoxFileStamp(null, true);

            SendBoxFileToECUTask task = new SendBoxFileToECUTask(vecu);
            Assert.True(task.SetBoxFile(path, false));
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            Assert.Equal(code, ecu.Code.Skip(0x4000).Take(code.Length));
            Assert.Equal(data, ecu.Data.Take(data.Length));
        }

        [Fact]
        public void LoadAllDataFromECUReadsTheTemplatesDataImage()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            new Random(3).NextBytes(ecu.Data);

            LoadAllDataFromECUTask task = new LoadAllDataFromECUTask(vecu, false);
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            Assert.Equal(ecu.Data.Take(0x1000), task.Data.Data);
        }

        [Fact]
        public void SendAllDataToECUWritesTheDataImage()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            BinaryFile data = vecu.Template.GetTemplateDataFile();
            new Random(4).NextBytes(data.Data);

            SendAllDataToECUTask task = new SendAllDataToECUTask(vecu);
            task.SetData(data);
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            Assert.Equal(data.Data, ecu.Data.Take(0x1000));
        }

        /// <summary>
        /// A task on an existing virtual ECU suspends the running comms and resumes them after.
        /// </summary>
        [Fact]
        public void SendAllDataToECUResumesTheCommsItSuspended()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            var settings = new CommunicationSettings();
            settings.IsCommsEnabled = true;
            settings.IsSerialCommsEnabled = true;
            settings.IsUSBCommsEnabled = false;
            settings.AddSerialPort("COM97", true);
            GarriNex.Core.Comms.Start(settings);

            SendAllDataToECUTask task = new SendAllDataToECUTask(vecu);
            task.SetData(vecu.Template.GetTemplateDataFile());
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            Assert.Equal(CommsManagerStatus.Active, GarriNex.Core.Comms.Status);
            GarriNex.Core.Comms.Stop();
        }

        /// <summary>
        /// The host asks for the IDLE setting; the task loads its two bytes into the setting's
        /// data item.
        /// </summary>
        [Fact]
        public void LoadSelectedDataFromECUReadsTheRequestedSetting()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            new Random(3).NextBytes(ecu.Data);
            vecu.AddSettingOrTable("IDLE", false);

            LoadSelectedDataFromECUTask task = new LoadSelectedDataFromECUTask(vecu, false);
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            DataItem idle = vecu.GetDataItem(vecu.Template.UserInterface.GetUserItem("IDLE").DataItem, 0);
            Assert.False(idle.LoadPending);
            Assert.Equal(BitConverter.ToUInt16(ecu.Data, 0x100), idle.RawData.GetCellData());
        }

        [Fact]
        public void SendSelectedDataToECUWritesTheChangedSetting()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            DataItem idle = vecu.AddDataItem(vecu.Template.UserInterface.GetUserItem("IDLE").DataItem, 0, false);
            Assert.Equal(DataSetResult.Success, idle.SetValue(850L, false));
            vecu.BeginSaveRequests();
            Assert.True(vecu.RequestToSave(idle));

            SendSelectedDataToECUTask task = new SendSelectedDataToECUTask(vecu);
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            Assert.Equal(850, BitConverter.ToUInt16(ecu.Data, 0x100));
        }

        /// <summary>
        /// The fast internal load brings the logger's sectors 1 and 2 over the high-speed upload
        /// into the raw image, at their sector offsets.
        /// </summary>
        [Fact]
        public void FastInternalLoadBringsTheSectorsIntoTheRawImage()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);

            FastInternalLoadLoggedDataOverCANTask task = new FastInternalLoadLoggedDataOverCANTask(vecu, loggerforsectors12(vecu));
            task.CANCaptureId = ecu.StreamId;
            task.Run();

            Assert.Equal(Status.Success, task.Result);
            assertrawholdsfiles12(ecu, task.RawPathname);
        }

        /// <summary>
        /// The external load writes its config, starts the download program beside EldaRix.dll
        /// (here its stand-in, reading the ECU's disk), waits for its exit and reads its log.
        /// </summary>
        [Fact]
        public void FastExternalLoadBringsTheSectorsIntoTheRawImage()
        {
            LoggingECUStandIn ecu;
            VirtualECUDevice vecu = connectsample(out ecu);
            Environment.SetEnvironmentVariable("ELDARIX_LOGGER_FOLDER", ecu.LoggerFolder);

            FastExternalLoadLoggedDataOverCANTask task = new FastExternalLoadLoggedDataOverCANTask(loggerforsectors12(vecu));
            task.Run();

            Assert.Equal(CANECUFastDataLoadProcessResult.Success, task.Result);
            assertrawholdsfiles12(ecu, task.RawPathname);
        }

        /// <summary>
        /// When the download program cannot be started the external load fails, and still
        /// restores the main window it minimised and closes its progress.
        /// </summary>
        [Fact]
        public void FastExternalLoadThatCannotStartRestoresTheWindow()
        {
            new TestHost(m_root);
            int restored = 0, finished = 0;
            GarriNex.RestoreMainWindow = () => restored++;
            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(Type2LoggerTests.WriteImage(m_root), Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2")), 4, 0, 10));
            FastExternalLoadLoggedDataOverCANTask task = new FastExternalLoadLoggedDataOverCANTask(logger);
            task.FinishProgress += () => finished++;
            string program = CANECUFastDataLoadConfiguration.DefaultFastLoadProcessFilename;
            CANECUFastDataLoadConfiguration.DefaultFastLoadProcessFilename = "NoSuchFastDownload.exe";
            try
            {
                task.Run();
            }
            finally
            {
                CANECUFastDataLoadConfiguration.DefaultFastLoadProcessFilename = program;
            }

            Assert.Equal(CANECUFastDataLoadProcessResult.NoUSBInterface, task.Result);
            Assert.Equal(1, restored);
            Assert.Equal(1, finished);
        }

        /// <summary>
        /// A raw file of the same name already in the output folder stops the copy: the decode
        /// stops, closes its progress box, and the process goes on.
        /// </summary>
        [Fact]
        public void DecodeLoggedDataClosesItsProgressWhenTheRawFileCannotBeCopied()
        {
            new TestHost(m_root);
            string rawpath = Type2LoggerTests.WriteImage(m_root);
            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(rawpath, Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2")), 4, 0, 10));
            var settings = new DecodeLoggedDataFromECUSettings(rawpath, DecodeLoggedDataFromECUSettings.OutputFormat.CommaSeparatedValue65K);
            settings.OutputFolder = Path.Combine(m_root, "decoded");
            settings.LeaveOriginalRawFile = true;
            settings.OpenFolderOnCompletion = false;
            Directory.CreateDirectory(settings.OutputFolder);
            File.WriteAllText(Path.Combine(settings.OutputFolder, settings.FilenamePrefix + ".raw"), "");

            var task = new DecodeLoggedDataFromECUTask(logger, settings);
            task.Run();

            Assert.Empty(Directory.GetFiles(settings.OutputFolder, "*.csv"));
        }

        /// <summary>
        /// Comms stopped and resumed take the device-search sync handler once, not once per
        /// start, and none is left to restart comms while they are stopped.
        /// </summary>
        [Fact]
        public void CommsStoppedAndResumedHandleTheSearchSyncOnce()
        {
            var host = new TestHost(m_root);
            var settings = new CommunicationSettings();
            settings.IsCommsEnabled = true;
            settings.IsSerialCommsEnabled = true;
            settings.IsUSBCommsEnabled = false;
            settings.AddSerialPort("COM97", true);
            FieldInfo sync = typeof(DataManager).GetField("SyncSearchEvent", BindingFlags.NonPublic | BindingFlags.Instance);

            host.Comms.Start(settings);
            host.Comms.Stop();
            Assert.Null(sync.GetValue(host.Data));
            host.Comms.Resume();
            host.Comms.Stop();
            host.Comms.Resume();
            Assert.Single(((Action)sync.GetValue(host.Data)).GetInvocationList());
            host.Comms.Stop();
        }

        /// <summary>
        /// A search batch that loses a device and then finds it again is handled in queue order,
        /// even when the application thread runs posted work later: the device stays present.
        /// </summary>
        [Fact]
        public void CommsSearchBatchLostThenFoundKeepsTheDevice()
        {
            new TestHost(m_root);
            var settings = new CommunicationSettings();
            settings.IsCommsEnabled = true;
            settings.IsSerialCommsEnabled = true;
            settings.IsUSBCommsEnabled = false;
            settings.AddSerialPort("COM97", true);
            var comms = new CommsManager();
            comms.Start(settings);
            comms.Suspend();
            var posted = new List<Action>();
            GarriNex.BeginInvoke = (function, parameters) => posted.Add(() => function.DynamicInvoke(parameters));
            var dev = new SerialECUDevice(null);
            var engine = (DeviceSearchEngine)typeof(CommsManager).GetField("m_searchengine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(comms);
            engine.PendingEvents.AddLast(new DeviceSearchEngine.SyncEvent(DeviceSearchEngine.EventType.DeviceLost, dev));
            engine.PendingEvents.AddLast(new DeviceSearchEngine.SyncEvent(DeviceSearchEngine.EventType.NewDeviceFound, dev));

            typeof(CommsManager).GetMethod("Data_SyncSearchEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(comms, null);
            posted.ForEach(post => post());

            Assert.Contains(dev, comms.ECUDevices);
            comms.Stop();
        }

        /// <summary>
        /// A logger on the ECU with sectors 1 and 2 set up for loading.
        /// </summary>
        private static Type2DataLogger loggerforsectors12(VirtualECUDevice vecu)
        {
            Type2DataLogger logger = new Type2DataLogger();
            Assert.True(logger.Create(vecu.ECU));
            logger.SetupLoadSectorHeaders(new LinkedList<ushort>(new ushort[] { 1, 2 }));
            return logger;
        }

        /// <summary>
        /// The raw image holds the disk's files 1 and 2 at their sector offsets; it is deleted.
        /// </summary>
        private static void assertrawholdsfiles12(LoggingECUStandIn ecu, string rawpathname)
        {
            byte[] raw = File.ReadAllBytes(rawpathname);
            File.Delete(rawpathname);
            for (int n = 1; n <= 2; n++)
            {
                string name = string.Format("{0:X8}.raw", n);
                Assert.Equal(File.ReadAllBytes(Path.Combine(ecu.LoggerFolder, name)), raw.Skip(n * LoggingECUStandIn.FileSize).Take(LoggingECUStandIn.FileSize));
            }
        }
    }
}
