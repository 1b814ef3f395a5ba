using System;
using System.IO;
using System.Linq;
using System.Threading;

using EldaRix.Devices.Stub;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.USB;
using EldaRix.Logging.Onboard;
using EldaRix.Tests.Log;
using EldaRix.TextFile.IntelHex;
using EldaRix.VirtualECUManagement;
using Xunit;

namespace EldaRix.Tests.IO
{
    /// <summary>
    /// The online logger jobs against the stand-in USB-CAN interface and its logging ECU on CAN
    /// channel 1 (the channel SD-Log Manager searches).
    /// </summary>
    public class OnlineLoggerTests
    {
        const string ECUIdentifier = "#940BC050";
        const uint ECUSerial = 12345;

        /// <summary>
        /// Engine speed (16-bit) every 100 ms and throttle position (8-bit mean) every 200 ms, at
        /// their addresses in the test template 940BC05A.ec2.
        /// </summary>
        static readonly byte[][] Channels = new byte[][]
        {
            LoggerFiles.Channel(0x40, 0x00, 0, 0x1000, 8),
            LoggerFiles.Channel(0x00, 0x04, 0, 0x1002, 9),
        };

        /// <summary>
        /// The logger disk numbers its files from 0: session 7 in files 0-2, session 8 in file 3.
        /// </summary>
        internal static string WriteDisk()
        {
            string folder = LoggerFiles.NewFolder();
            DateTime start = SpanIndexingTests.SessionStart;
            byte[][] channels = Channels;
            byte[] even = new byte[] { 0x5A, 0xE8, 0x03, 0x50 };
            byte[] odd = new byte[] { 0xA5, 0xD0, 0x07, 0x66 };
            LoggerFiles.Write(folder, 0, 7, 0, start, 1, channels, even, odd, even);
            LoggerFiles.Write(folder, 1, 7, 1, start.AddMinutes(10), 5, channels, even, odd);
            LoggerFiles.Write(folder, 2, 7, 2, start.AddMinutes(20), 5, channels, even);
            LoggerFiles.Write(folder, 3, 8, 0, start.AddHours(1), 1, channels, even, odd);
            return folder;
        }

        /// <summary>
        /// Takes the interface through what the USB bus does with a newly found unit, lets the
        /// interface run the CAN search that DeviceSearchEngine.AddAutoUSBCANSearch(1, 500k)
        /// requests, and connects the ECU it finds as SD-Log Manager does.
        /// </summary>
        internal static VirtualECUDevice Connect(LoggingECUStandIn ecu, Ec3Document template, USBCANInterfaceStandIn usb = null)
        {
            usb = usb ?? new USBCANInterfaceStandIn(null, "#985A0110", "00004321", ecu);
            Assert.True(usb.Open());
            string text;
            ulong c0, c1, c2, c3;
            ushort buffersize;
            Assert.Equal(DeviceResult.Success, usb.GetIdentifier(out text));
            usb.GetSerialNumber(out text);
            usb.GetSupportedClasses(out c0, out c1, out c2, out c3);
            usb.GetBufferSize(out buffersize);
            usb.GetDeviceType(out usb.Function);
            usb.AssignUSBDeviceFunction();
            usb.SetNewSearchStatus(DeviceStatus.Acquired);
            usb.Close();

            Assert.True(usb.AllocateSearchForCANDevice(CANIdRecord.GetRecordForMBECAN(1, CANBaudRate.At500kbps)));
            usb.DeviceSearchProcedure();
            MBECANDevice can = (MBECANDevice)usb.SubDevices.First.Value;
            Assert.Equal(DeviceStatus.Acquired, can.Status);

            VirtualECUDevice vecu = new VirtualECUDevice(template);
            Assert.True(vecu.Connect(can, TimeSpan.Zero));
            Assert.Same(usb, vecu.Interface);
            return vecu;
        }

        internal static LoggingECUStandIn NewECU(string folder)
        {
            return new LoggingECUStandIn(ECUIdentifier, ECUSerial, 1, CANBaudRate.At500kbps, folder);
        }

        [Fact]
        public void ConnectGivesTheECUIdentifierAndSerial()
        {
            VirtualECUDevice vecu = Connect(NewECU(WriteDisk()), new Ec3Document());

            Assert.IsType<CANECUSystem>(vecu.ECU);
            Assert.Equal(VirtualECUDeviceCommsType.CAN, vecu.CommsType);
            Assert.Equal(1, vecu.CommsChannel);
            Assert.Equal("940", vecu.Identifier.Model);
            Assert.Equal('B', vecu.Identifier.Variant);
            Assert.Equal(50u, vecu.Identifier.FirmwareMinor);
            Assert.Equal(12345, vecu.SerialNumber);
            Assert.Equal("00012345", vecu.SerialNumberText);
        }

        [Fact]
        public void SpanLoaderListsTheSessionsOnTheECU()
        {
            LoggingECUStandIn ecu = NewECU(WriteDisk());
            VirtualECUDevice vecu = Connect(ecu, new Ec3Document());

            Type3DiskLoggerSpanLoaderTask task = new Type3DiskLoggerSpanLoaderTask(vecu);
            SpanIndexingTests.RunToEnd(task);

            // Logging is stopped first; the walk starts at the newest file and goes back.
            Assert.False(ecu.IsLogging);
            Assert.Equal(Type3DiskLoggerSpanLoaderTask.Result.Success, task.CurrentResult);
            Assert.Equal(4u, task.NumberLoggedFiles);
            Type3LoggerSpan[] spans = task.Spans.ToArray();
            Assert.Equal(2, spans.Length);
            Assert.Equal(8u, spans[0].Session);
            Assert.Equal(3u, spans[0].StartFile);
            Assert.Equal(1u, spans[0].NumberFiles);
            Assert.Equal(7u, spans[1].Session);
            Assert.Equal(0u, spans[1].StartFile);
            Assert.Equal(2u, spans[1].EndFile);
            Assert.Equal(3u, spans[1].NumberFiles);
            Assert.Equal(SpanIndexingTests.SessionStart, spans[1].StartDateTime);
        }

        [Fact]
        public void DataLoaderDownloadsASessionAndDecodesItToCSV()
        {
            string disk = WriteDisk();
            Ec3Document template = Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2"));
            VirtualECUDevice vecu = Connect(NewECU(disk), template);
            string rawfolder = LoggerFiles.NewFolder();
            string output = LoggerFiles.NewFolder();

            Type3LoggerReportSettings settings = new Type3LoggerReportSettings();
            Type3CSVReportGenerator generator = new Type3CSVReportGenerator(settings, null, Path.Combine(output, "S7.csv"));
            Type3DiskLoggerDataLoaderTask task = new Type3DiskLoggerDataLoaderTask(vecu, 0, 3, settings, template, null, generator,
                CANBaudRate.At500kbps, rawfolder, null);
            SpanIndexingTests.RunToEnd(task);

            Assert.Equal(Type3DiskLoggerDataLoaderTask.Result.Success, task.CurrentResult);
            // Each file comes over the CAN capture whole, as the disk holds it.
            for (int n = 0; n < 3; n++)
            {
                string name = string.Format("{0:X8}.raw", n);
                Assert.Equal(File.ReadAllBytes(Path.Combine(disk, name)), File.ReadAllBytes(Path.Combine(rawfolder, name)));
            }
            string[] lines = File.ReadAllLines(Path.Combine(output, "S7.csv"));
            Assert.Contains("Session,7,,", lines[0]);
            Assert.Equal("Date-Time,Address,Engine Speed,Throttle Position (AVG)", lines[2]);
            // Six rows: three from file 0, two from file 1, one from file 2 at its own start time.
            Assert.Equal(6, lines.Skip(4).Count(l => l.Length > 0));
            Assert.StartsWith("2019-12-05 10:00:00.100,0x000000000204,2000,", lines[5]);
            Assert.StartsWith("2019-12-05 10:20:00.000,0x000000020200,1000,", lines[9]);
        }

        [Fact]
        public void DebugTaskWritesOneRowPerFileHeader()
        {
            string folder = WriteDisk();
            VirtualECUDevice vecu = Connect(NewECU(folder), new Ec3Document());
            string csv = Path.Combine(folder, "headers.csv");

            SpanIndexingTests.RunToEnd(new Type3DiskLoggerSpanDebugTask(vecu, csv));

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(5, lines.Length);
            Assert.Equal("File#,Session,Index,Date/Time,Start-Event,Revision", lines[0]);
            Assert.StartsWith("0x00000002,7,2,2019-12-05_10:20:00.000,", lines[3]);
            Assert.StartsWith("0x00000003,8,0,2019-12-05_11:00:00.000,", lines[4]);
            // The 17 header bytes follow: the marker first.
            Assert.Contains(",0xDA,0x53,", lines[4]);
        }

        /// <summary>
        /// A high-speed load of logger segment 1 closes the interface it opened once it is done.
        /// </summary>
        [Fact]
        public void AHighSpeedSegmentLoadClosesTheInterface()
        {
            LoggingECUStandIn ecu = NewECU(WriteDisk());
            VirtualECUDevice vecu = Connect(ecu, new Ec3Document());
            AddressRange segment = new AddressRange();
            Assert.True(segment.FromStartAndEnd(DataClass.Logger, 1, 0, 0xFFFF, false));
            Assert.True(vecu.ECU.LoadAddressRange(segment));
            vecu.ECU.CurrentHighSpeedTransfer = new ECUSystem.HighSpeedTransferProperties(ecu.StreamId);

            Assert.Equal(SystemResult.Success, vecu.ECU.LoadDataHighSpeed(TransactionRunMode.ThisThread));
            Assert.False(((MBECANDevice)vecu.ECU.GetPrimaryDevice()).IsOpen);
        }

        /// <summary>
        /// A disk logger file read of file 0 closes the interface it opened once it is done.
        /// </summary>
        [Fact]
        public void ADiskLoggerFileReadClosesTheInterface()
        {
            LoggingECUStandIn ecu = NewECU(WriteDisk());
            VirtualECUDevice vecu = Connect(ecu, new Ec3Document());
            string path = Path.Combine(LoggerFiles.NewFolder(), "00000000.raw");
            vecu.ECU.CurrentHighSpeedTransfer = new ECUSystem.DiskLoggerFileReadProperties(ecu.StreamId, 0, path, false);

            Assert.Equal(SystemResult.Success, vecu.ECU.LoadDiskLoggerFile(TransactionRunMode.ThisThread));
            Assert.False(((MBECANDevice)vecu.ECU.GetPrimaryDevice()).IsOpen);
        }

        /// <summary>
        /// An interface on whose bus the end of a code download (frame 3, 3) is lost, so the ECU
        /// never acknowledges it.
        /// </summary>
        class LostCodeDownloadEndInterface : USBCANInterfaceStandIn
        {
            public LostCodeDownloadEndInterface(LoggingECUStandIn ecu) : base(null, "#985A0110", "00004321", ecu) { }

            public override bool Transaction(byte[] outdata, uint noutbytes, byte[] indata, uint ninexpected, out uint ninbytes)
            {
                if (outdata[0] == (byte)MBEUSBRequestClass.MBECANSingleFrameTransactions && outdata[1] == (byte)MBEUSBRequestFunction.StartSingleFrameTransaction && outdata[11] == 3 && outdata[12] == 3)
                    outdata[12] = 0;
                return base.Transaction(outdata, noutbytes, indata, ninexpected, out ninbytes);
            }
        }

        /// <summary>
        /// A code download whose end the ECU never acknowledges fails rather than passing as done.
        /// </summary>
        [Fact]
        public void ACodeDownloadWhoseEndIsNotAcknowledgedFails()
        {
            LoggingECUStandIn ecu = NewECU(WriteDisk());
            VirtualECUDevice vecu = Connect(ecu, new Ec3Document(), new LostCodeDownloadEndInterface(ecu));
            IntelHexDocument hex = new IntelHexDocument();
            Assert.True(hex.AddData(new byte[256], 0, 0));
            Assert.True(vecu.ECU.AddCodeToBuffer(hex, true));

            Assert.Equal(SystemResult.BadResponse, vecu.ECU.SendCode(TransactionRunMode.ThisThread));
        }

        /// <summary>
        /// The data erase request reaches the interface (this stand-in answers its class as
        /// unsupported) rather than being dropped unsent as NoResponse.
        /// </summary>
        [Fact]
        public void EraseDataSendsItsRequestToTheInterface()
        {
            USBCANInterfaceStandIn usb = new USBCANInterfaceStandIn(null, "#985A0110", "00004321", null);
            Assert.True(usb.Open());

            Assert.Equal(DeviceResult.NoSupport, usb.EraseData(DataClass.Logger));
        }

        [Fact]
        public void AJobThatEndedBeforeItWasStoppedLeavesTheECUFreeForTheNext()
        {
            LoggingECUStandIn ecu = NewECU(WriteDisk());
            VirtualECUDevice vecu = Connect(ecu, new Ec3Document());
            ECUSystem sys = vecu.ECU;
            ManualResetEvent done = new ManualResetEvent(false);
            sys.TransactionComplete += delegate (ECUSystem s, TransactionType t) { done.Set(); };

            // The code erase runs on its own thread; the stop (a late cancel) comes after its end.
            Assert.Equal(SystemResult.Success, sys.EraseCode(TransactionRunMode.NewThreadAndReturn));
            Assert.True(done.WaitOne(30000));
            Assert.True(sys.CurrentTransaction.Join(10000));
            Assert.Equal(SystemResult.Success, sys.StopCurrentTransaction(false));
            Assert.Null(sys.CurrentTransaction);

            // The next job runs instead of being refused as busy.
            Assert.Equal(SystemResult.Success, sys.EraseCode(TransactionRunMode.ThisThread));
        }
    }
}
