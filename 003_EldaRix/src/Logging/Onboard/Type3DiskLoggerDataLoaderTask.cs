using System;
using System.Threading;
using System.IO;
using EldaRix.VirtualECUManagement;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.IO.USB;
using EldaRix.Profiles;
using EldaRix.Logging.Onboard;

namespace EldaRix.Logging.Onboard
{
	/// <summary>
	/// A task to run in the background to download entire logger disk images.
	/// </summary>
	public class Type3DiskLoggerDataLoaderTask : Type3DiskLoggerTaskBase, IDisposable
	{
		/// <summary>
		/// The result of the action.
		/// </summary>
		public enum Result : int
		{
			/// <summary>
			/// No result yet.
			/// </summary>
			None = 0,
			/// <summary>
			/// Completed successfully.
			/// </summary>
			Success = 1,
			/// <summary>
			/// The target didn't respond
			/// </summary>
			ECUDataFailedToLoad = 2,
			/// <summary>
			/// The logger data could not be decoded.
			/// </summary>
			FailedToDecodeData = 3,
			/// <summary>
			/// The logger headers could not be decoded.
			/// </summary>
			FailedToDecodeHeader = 4,
			/// <summary>
			/// Task was cancelled before completion.
			/// </summary>
			Cancelled = 5,
		}
		/// <summary>
		/// The first file to attempt.
		/// </summary>
		public UInt32 StartFile { get; protected set; }
		/// <summary>
		/// The number of files to attempt.
		/// </summary>
		public UInt32 NumberFiles { get; protected set; }
		/// <summary>
		/// Filter and other settings for report generation.
		/// </summary>
		public Type3LoggerReportSettings ReportSettings { get; protected set; }
		/// <summary>
		/// The template used for the report.
		/// </summary>
		public Ec3Document Template { get; protected set; }
		/// <summary>
		/// The profile to use.
		/// </summary>
		public UserProfile Profile { get; protected set; }
		/// <summary>
		/// The CAN capture ID to use when loading.
		/// </summary>
		public UInt32 CANCaptureId { get; set; }
		/// <summary>
		/// The CAN bus speed setting for the target.
		/// </summary>
		public CANBaudRate CANSpeed { get; protected set; }
		/// <summary>
		/// The report file generator.
		/// </summary>
		protected Type3CSVReportGenerator m_generator;
		/// <summary>
		/// The last result reported.
		/// </summary>
		public Type3DiskLoggerDataLoaderTask.Result CurrentResult { get; protected set; }
		/// <summary>
		/// The index of the current file.
		/// </summary>
		protected UInt32 m_currentfile;
		/// <summary>
		/// The last ECU result.
		/// </summary>
		public SystemResult LastECUResult { get; protected set; }
		/// <summary>
		/// The last decode result.
		/// </summary>
		public Type3LoggerData.DecodeResult LastDecodeResult { get; protected set; }
		/// <summary>
		/// Include sub folders when loading from disk?
		/// </summary>
		protected bool m_incsubfolders;
		/// <summary>
		/// Target zraw file.
		/// </summary>
		public ZRAWFile OutputZRawFile { get; protected set; }

		/// <summary>
		/// Basic constructor for online data.
		/// </summary>
		/// <param name="vecu">The VECU interface to the target.</param>
		/// <param name="startfile">The first file to attempt.</param>
		/// <param name="nfiles">The number of files to attempt.</param>
		/// <param name="settings">The decode and filter settings.</param>
		/// <param name="template">The template document.</param>
		/// <param name="profile">The user profile.</param>
		/// <param name="generator">The file generation target.</param>
		/// <param name="baud">The CAN bus speed setting for the target.</param>
		/// <param name="rawfolder">A temporary path for intermediary raw files.</param>
		public Type3DiskLoggerDataLoaderTask(VirtualECUDevice vecu, UInt32 startfile, UInt32 nfiles, Type3LoggerReportSettings settings, Ec3Document template, UserProfile profile, Type3CSVReportGenerator generator, CANBaudRate baud, String rawfolder, ZRAWFile zrawOut)
			: base(vecu)
		{
			// Online construction shares its checks and setup with the ECU constructor through
			// construct, so the two paths cannot drift apart.
			construct(vecu.ECU, startfile, nfiles, settings, template, profile, generator, baud, rawfolder, zrawOut);
		}


		public Type3DiskLoggerDataLoaderTask(ECUSystem ecu, UInt32 startfile, UInt32 nfiles, Type3LoggerReportSettings settings, Ec3Document template, UserProfile profile, Type3CSVReportGenerator generator, CANBaudRate baud, String rawfolder, ZRAWFile zrawOut)
			:base(ecu)
		{
			construct(ecu, startfile, nfiles, settings, template, profile, generator, baud, rawfolder, zrawOut);
		}

		/// <summary>
		/// Settings and generator must be non-null, and rawfolder must already exist, because each
		/// loaded file is written into it as a .raw file and then read back for decoding.
		/// </summary>
		private void construct(ECUSystem ecu, UInt32 startfile, UInt32 nfiles, Type3LoggerReportSettings settings, Ec3Document template, UserProfile profile, Type3CSVReportGenerator generator, CANBaudRate baud, String rawfolder, ZRAWFile zrawOut)
		{
			if (settings == null)
				throw new ArgumentNullException("Must supply decode settings");
			if (generator == null)
				throw new ArgumentNullException("Must supply output file generator.");
			if (!Directory.Exists(rawfolder))
				throw new ArgumentNullException("The temporary folder for raw files must exist.");
			StartFile = startfile;
			NumberFiles = nfiles;
			// The default capture ID can be changed after construction, since the setter is
			// public; it is read each time a file transfer is set up.
			CANCaptureId = 0x70a;
			ReportSettings = settings;
			this.Template = template;
			Profile = profile;
			CANSpeed = baud;
			this.OutputZRawFile = zrawOut;
			m_generator = generator;
			// In online mode the temporary raw folder serves as the input folder, so runonline
			// writes and reads files there.
			m_inputfolder = rawfolder;
		}

		/// <summary>
		/// Constructor for loading from disk.
		/// </summary>
		/// <param name="inputfolder">The raw logger data source folder.</param>
		/// <param name="startfile">The first file to attempt.</param>
		/// <param name="nfiles">The number of files to attempt.</param>
		/// <param name="settings">The decode and filter settings.</param>
		/// <param name="template">The template document.</param>
		/// <param name="profile">The user profile.</param>
		/// <param name="generator">The file generation target.</param>
		public Type3DiskLoggerDataLoaderTask(String inputfolder, UInt32 startfile, UInt32 nfiles, Type3LoggerReportSettings settings, Ec3Document template, UserProfile profile, Type3CSVReportGenerator generator, Boolean incsubfolders, ZRAWFile outZraw)
			:base(inputfolder)
		{
			// The offline constructor does not check that the folder exists; a missing folder or
			// file only shows up when File.OpenRead fails in runoffline.
			if (settings == null)
				throw new ArgumentNullException("Must supply decode settings");
			if (generator == null)
				throw new ArgumentNullException("Must supply output file generator.");
			StartFile = startfile;
			NumberFiles = nfiles;
			CANCaptureId = 0x70a;
			ReportSettings = settings;
			this.Template = template;
			Profile = profile;
			OutputZRawFile = outZraw;
			m_incsubfolders = incsubfolders;
			m_generator = generator;
		}

		public void Dispose()
		{
		}

		protected override void runonline()
		{
			m_currentload = 0.0;
			m_totalload = (Double)NumberFiles;
			int retryCount;
			// A first transfer with capture ID 0, file 0 and no path, flagged true, runs before
			// any file is read; the inter-read delay below comes from the USB statistics gathered
			// after it.
			ECUSystem.DiskLoggerFileReadProperties highSpeedTransfer = new ECUSystem.DiskLoggerFileReadProperties(0, 0, null, true);
			ECU.CurrentHighSpeedTransfer = highSpeedTransfer;
			//Load the entire disk up; that is, load all the files.
			ECU.LoadDiskLoggerFile(TransactionRunMode.ThisThread);

			Int32 delaytime;
			switch(CANSpeed)
			{
				case CANBaudRate.At250kbps:
					// The delay is a per-speed budget minus the measured average gap between
					// reads, so slower links wait longer. For example, at 250 kbps with an average
					// of 1.6 ms the cast truncates to 1, giving 4 - 1 = 3 ms.
					delaytime = 4 - (Int32)(USBDevice.SegmentReadStatistics.AverageTimeBetweenReads);
					break;
				case CANBaudRate.At500kbps:
					delaytime = 2 - (Int32)(USBDevice.SegmentReadStatistics.AverageTimeBetweenReads);
					break;
				default:
					delaytime = 1 - (Int32)(USBDevice.SegmentReadStatistics.AverageTimeBetweenReads);
					break;
			}
			// A measured average larger than the budget would give a negative delay, so it is
			// clamped to zero.
			if (delaytime < 0)
				delaytime = 0;
			notifynewmessage(String.Format("Using inter-read delay time {0} ms from tested avg {1:F02} ms", delaytime, USBDevice.SegmentReadStatistics.AverageTimeBetweenReads));

			//Decode them.
			CurrentResult = Result.None;
			for(UInt32 nfile = 0; nfile < NumberFiles && !m_cancel; nfile++) 
			{
				// File numbers are absolute: with StartFile = 0x10 and NumberFiles = 3 the files
				// read are 0x10, 0x11 and 0x12, while progress counts from 0.
				m_currentfile = nfile + StartFile;
				notifyprogress(m_currentfile, m_totalload, m_currentload);
				// Load the file from the device.
				notifynewmessage(String.Format("Loading file {0:X}...", m_currentfile));
				// The name is the file number as eight hex digits, for example file 0x1A becomes
				// 0000001A.raw.
				String path = Path.Combine(m_inputfolder, String.Format("{0:X08}.raw", m_currentfile));
				// A new transfer object is built for each file, so the delay has to be set on
				// every new instance.
				highSpeedTransfer = new ECUSystem.DiskLoggerFileReadProperties(CANCaptureId, m_currentfile, path, false);
				ECU.CurrentHighSpeedTransfer = highSpeedTransfer;
				highSpeedTransfer.InterReadDelay = delaytime;
				Type3LoggerFileHeader header = null;
				Byte[] rawdata = null;
				//Retry to load the ECU file up to four times.
				retryCount = 0;
				do
				{
					// Both are cleared on each pass so that results from a failed attempt cannot
					// satisfy the success checks after the loop.
					header = null;
					rawdata = null;
					//Initiate a transfer from the device.
					LastECUResult = ECU.LoadDiskLoggerFile(TransactionRunMode.ThisThread);
					notifynewmessage(USBDevice.SegmentReadStatistics.ToString());
					if (LastECUResult == SystemResult.Success)
					{
						notifynewmessage(String.Format("Loaded file {0:X}.", m_currentfile));
						if(OutputZRawFile != null)
						{
							OutputZRawFile.ImportFile(path);
						}
						//Get the header.

						BinaryReader reader = new BinaryReader(File.OpenRead(path), System.Text.Encoding.Default);
						// Only the first 64 KiB are read, and the buffer is always that size. If
						// the file is shorter the tail stays zero, and the return value of Read is
						// ignored.
						rawdata = new Byte[65536];
						reader.Read(rawdata, 0, 65536);

						reader.Close();

						// A null header counts as a failed attempt and is retried just like a
						// communications failure.
						header = Type3LoggerFileHeader.FromBytes(rawdata, m_currentfile);

					}
					if(LastECUResult != SystemResult.Success || header == null)
					{
						if (LastECUResult != SystemResult.Success)
							notifynewmessage(String.Format("Retry Load on file {0:X} comms failed with result {1}", m_currentfile, LastECUResult.ToString()));
						else
							notifynewmessage(String.Format("Retry Load on file {0:X} header decode failed.", m_currentfile));
						Thread.Sleep(250);
						retryCount++;
						// The delay is set again before the retry, keeping the per-file value on
						// the transfer object.
						highSpeedTransfer.InterReadDelay = delaytime;
					}
					if (LastECUResult == SystemResult.Success && header != null)
						break;
				} while (retryCount < 4);
				if (LastECUResult != SystemResult.Success || header == null || rawdata == null)
				{
					// A failure on any file ends the whole run, unlike offline mode, which moves
					// on to the next file. The result depends only on the last ECU result, and a
					// bad header after a good transfer counts as a header failure.
					CurrentResult = LastECUResult == SystemResult.Success ? Result.FailedToDecodeHeader : Result.ECUDataFailedToLoad;
					break;
				}
				// start the output report.
				if (!m_generator.IsWriting)
					m_generator.BeginWrite(header, Template);
				//Decode the data.
				notifynewmessage(String.Format("Decoding file {0:X}...", m_currentfile));
				// The time offset is the file number times 65536 plus the 512-byte header. For
				// example, file 3 gives 3 × 65536 + 512 = 197120.
				UInt64 timeOffset = ((UInt64)m_currentfile << 16) + 512u;
				// Decoding starts at byte 512, after the header. The number 5 and header.Channels
				// are passed as the Decode parameters expect.
				LastDecodeResult = Type3LoggerData.Decode(
					rawdata, 512, 65535, timeOffset, header.StartDateTime,
					5, header.Channels, m_generator);
				m_generator.Flush();
				// handle any errors.
				if (LastDecodeResult != Type3LoggerData.DecodeResult.Done)
				{
					CurrentResult = Result.FailedToDecodeData;
					notifynewmessage(String.Format("Failed to decode on file {0:X} failed with result {1}", m_currentfile, LastDecodeResult.ToString()));
				}
				else
				{
					CurrentResult = Result.Success;
					notifynewmessage(String.Format("Decoded file {0:X}.", m_currentfile));
				}
				// loop for the next one.
				m_currentload++;
				notifyprogress(m_currentfile, m_totalload, m_currentload);
			}
			// EndWriting runs even after cancellation, a break or zero files. Cancellation then
			// overrides any earlier result.
			m_generator.EndWriting();
			if (m_cancel)
				CurrentResult = Result.Cancelled;
			notifyloadcomplete();
		}
		/// <summary>
		/// Reads the same .raw naming from the input folder with no retries; a missing file throws
		/// from File.OpenRead.
		/// </summary>
		protected override void runoffline()
		{
			m_currentload = 0.0;
			m_totalload = (Double)NumberFiles;
			CurrentResult = Result.None;
			Byte[] rawdata;
			Type3LoggerFileHeader header = null;

			// Unlike the online path, a header failure here skips that file and the loop
			// continues.
			for(UInt32 nfile = 0; nfile < NumberFiles && !m_cancel; nfile++) 
			{
				m_currentfile = nfile + StartFile;
				notifyprogress(m_currentfile, m_totalload, m_currentload);
				// Load the file from disk.
				notifynewmessage(String.Format("Loading file {0:X}...", m_currentfile));
				String path = Path.Combine(m_inputfolder, String.Format("{0:X08}.raw", m_currentfile));
				// An SD card keeps its files in subfolders of the input folder.
				if (m_incsubfolders)
				{
					String[] found = Directory.GetFiles(m_inputfolder, Path.GetFileName(path), SearchOption.AllDirectories);
					if (found.Length > 0)
						path = found[0];
				}
				if(OutputZRawFile != null)
				{
					OutputZRawFile.ImportFile(path);
				}
				//Get the header.

				BinaryReader reader = new BinaryReader(File.OpenRead(path), System.Text.Encoding.Default);
				rawdata = new Byte[65536];
				reader.Read(rawdata, 0, 65536);

				reader.Close();

				header = Type3LoggerFileHeader.FromBytes(rawdata, m_currentfile);
				if (header != null) 
				{
					// start the output report.
					if (!m_generator.IsWriting)
						m_generator.BeginWrite(header, Template);
					//Decode the data.
					notifynewmessage(String.Format("Decoding file {0:X}...", m_currentfile));
					UInt64 timeOffset = ((UInt64)m_currentfile << 16) + 512u;
					LastDecodeResult = Type3LoggerData.Decode(
						rawdata, 512, 65535, timeOffset, header.StartDateTime,
						5, header.Channels, m_generator);
					m_generator.Flush();
					// handle any errors.
					if (LastDecodeResult != Type3LoggerData.DecodeResult.Done)
					{
						CurrentResult = Result.FailedToDecodeData;
						notifynewmessage(String.Format("Failed to decode on file {0:X} failed with result {1}", m_currentfile, LastDecodeResult.ToString()));
					}
					else
					{
						CurrentResult = Result.Success;
						notifynewmessage(String.Format("Decoded file {0:X}.", m_currentfile));
					}
				}
				else
				{
					CurrentResult = Result.FailedToDecodeHeader;
					notifynewmessage(String.Format("Failed to decode header {0:X}.", m_currentfile));
				}
				// loop for the next one.
				m_currentload++;
				notifyprogress(m_currentfile, m_totalload, m_currentload);
			}
			m_generator.EndWriting();
			if (m_cancel)
				CurrentResult = Result.Cancelled;
			notifyloadcomplete();
		}
		protected String get16bithexfilename(UInt16 n)
		{
			// Each part is shifted by a multiple of 8 bits, but only the last one is masked to 4
			// bits.
			return String.Format("{0:X01}-{1:X01}-{2:X01}-{3:X01}", (n >> (8 * 3)), (n >> (8 * 2)), (n >> (8 * 1)), (n >> (8 * 0)) & 0x0F);
		}
		protected String getfilenameforfilenumber(UInt32 nfile)
		{
			// Files are grouped 0xFFFE to a folder: file 70000 goes to subfolder 1, entry 70000 -
			// 65534 = 4466.
			UInt16 subfolder = (UInt16)(nfile/0xFFFE);
			UInt16 childfolder = (UInt16)(nfile%0xFFFE);
			String subfoldername = get16bithexfilename(subfolder);
			String childfoldername = String.Format("{0}.RAW", get16bithexfilename(childfolder));
			return Path.Combine(m_inputfolder, Path.Combine(subfoldername, childfoldername));
		}
	}
}
