using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Diagnostics;

using EldaRix.Logging.Onboard;
using EldaRix.Logging;
using EldaRix.App.Files;

namespace EldaRix.App.Tasks
{
	/// <summary>
	/// Settings for decoding logged data from an ECU.
	/// </summary>
	public class DecodeLoggedDataFromECUSettings
	{
		/// <summary>
		/// This is the only format; the report writer is always told to use it.
		/// </summary>
		public enum OutputFormat { CommaSeparatedValue65K = 0 }

		public string RawPathname { get; protected set; }
		public OutputFormat Format { get; set; }
		public string OutputFolder { get; set; }
		public string FilenamePrefix { get; set; }
		public string FilenameExtension { get; set; }
		public bool CanCreateFolder { get; set; }
		public DataLoggerReportSuspendResumeMode SuspendResumeMode { get; set; }
		public RecordedTimebaseUnit TimebaseUnit { get; set; }
		public bool ZeroTime { get; set; }
		public bool OpenFolderOnCompletion { get; set; }
		public bool LeaveOriginalRawFile { get; set; }

		public DecodeLoggedDataFromECUSettings(string rawfile, OutputFormat format)
		{
			if(String.IsNullOrEmpty(rawfile))
			{
				throw new Exception("DecodeLoggedDataFromECUSettings() - Must supply a valid raw data file.");
			}
			RawPathname = rawfile;

			CanCreateFolder = true;
			SuspendResumeMode = DataLoggerReportSuspendResumeMode.NewFile;
			TimebaseUnit = RecordedTimebaseUnit.Seconds;
			ZeroTime = true;
			OpenFolderOnCompletion = true;
			// Repeats the assignment made above.
			RawPathname = rawfile;
			LeaveOriginalRawFile = false;

			DateTime now = DateTime.Now;
			// One timestamp names both the output folder and the files, for example
			// 20240131-14_05_09.
			String nowbit = now.ToString("yyyyMMdd-HH_mm_ss");
			FilenamePrefix = nowbit;

			// By default put the files in a timestamped folder, in the default user data folder.
			if(GarriNex.Core.Files != null)
			{
				ApplicationFileFolder folder = GarriNex.Core.Files.GetDefaultApplicationFolder(
					ApplicationFileType.LoggedData, ApplicationFolderPosition.User);
				if(folder != null)
				{
					OutputFolder = Path.Combine(folder.FolderUri, nowbit);
				}
			}

			// Format still has its default value here, which is the CSV format, so the extension
			// is always "csv".
			switch(Format)
			{
				case OutputFormat.CommaSeparatedValue65K:
					FilenameExtension = "csv";
					break;
			}
		}
	}

	/// <summary>
	/// Task to decode the data logged by an ECU into report files.
	/// </summary>
	public class DecodeLoggedDataFromECUTask : AsynchronousTaskManager
	{
		protected DataLogger m_logger;
		protected DecodeLoggedDataFromECUSettings m_settings;

		public DecodeLoggedDataFromECUTask(DataLogger logger, DecodeLoggedDataFromECUSettings settings)
			: base()
		{
			if(logger == null)
			{
				throw new Exception("DecodeLoggedDataFromECUTask() - Must provide data logger interface.");
			}

			// Settings are read only on the worker thread; they are checked here so that failures
			// show up on the caller's thread.
			if(settings == null)
			{
				throw new Exception("DecodeLoggedDataFromECUTask() - Must provided initialized settings.");
			}

			m_logger = logger;
			m_settings = settings;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_DecodeLoggedDataFromECU_Header");
			TextDefaultInitialMessage = GarriNex.GetText("Str_DecodeLoggedDataFromECU_Initial");
		}

		protected override void run()
		{
			Thread workerthread = new Thread(dotask);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(TextDefaultInitialHeader, TextDefaultInitialMessage);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		protected void dotask()
		{
			try
			{
				// Make the output folder if it doesn't exist
				if (!Directory.Exists(m_settings.OutputFolder) && m_settings.CanCreateFolder)
				{
					Directory.CreateDirectory(m_settings.OutputFolder);
				}

				// Load the data
				int reportsettings;
				// If loading fails, the dialog closes and the raw file stays where it was.
				if (!m_logger.LoadDataFromRawFile(m_settings.RawPathname, out reportsettings))
				{
					CloseProgressBox();
					return;
				}

				// Either copy or move the raw data file into the output folder.
				String neworiginalpathname = Path.Combine(m_settings.OutputFolder, String.Format("{0}.raw", m_settings.FilenamePrefix));
				if (!m_settings.LeaveOriginalRawFile)
				{
					// By default the raw file is moved, so it exists only in the output folder
					// afterwards.
					File.Move(m_settings.RawPathname, neworiginalpathname);
				}
				else
				{
					// This throws if a file with the same name is already in the output folder.
					File.Copy(m_settings.RawPathname, neworiginalpathname);
				}

				// Now write the report files
				LinkedList<String> createdpathnames;
				switch (m_settings.Format)
				{
					case DecodeLoggedDataFromECUSettings.OutputFormat.CommaSeparatedValue65K:
						m_logger.WriteCSVReportFiles(m_settings.OutputFolder, m_settings.FilenamePrefix, m_settings.FilenameExtension, true,
							m_settings.SuspendResumeMode, m_settings.ZeroTime, m_settings.TimebaseUnit, DataLoggerTimebase.SessionTime, out createdpathnames);
						break;
				}

				// Open it
				if (m_settings.OpenFolderOnCompletion)
				{
					// Opens the folder in the system shell once the reports have been written.
					Process.Start(m_settings.OutputFolder);
				}

				CloseProgressBox();
			}
			catch
			{
				// A locked raw file, a same-named file in the output folder or a missing output folder
				// stops the decode; the progress box still closes.
				CloseProgressBox();
			}
		}
	}
}
