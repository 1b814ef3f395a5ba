using System.Threading;
using System.IO;

using EldaRix.App.Files;
using EldaRix.Compression;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class OpenBoxFileTask : AsynchronousTaskManager
	{
		/// <summary>
		/// Boxfile contained in file (if task is successful).
		/// </summary>
		public BoxFile BoxFile { get; protected set; }

		/// <summary>
		/// Passed to the dialog as its message, so the user sees which file is being opened.
		/// </summary>
		protected string m_pathname;
		protected bool m_extractall;

		/// <summary>
		/// Creates new File Task.
		/// </summary>
		/// <param name="pathname">Box file pathname to open.</param>
		/// <param name="extractall">Initial setting for extracting all files (can be changed using BoxFile.SetExtractConditions method).</param>
		public OpenBoxFileTask(string pathname, bool extractall)
			: base()
		{
			m_pathname = pathname;
			m_extractall = extractall;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_FileTask_OpenBoxFile_Header");
		}

		protected override void run()
		{
			Thread workerthread = new Thread(openfile);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, m_pathname);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		/// <summary>
		/// Runs on the worker thread. BoxFile is left null if the file is not a box file, because
		/// of the "as" cast.
		/// </summary>
		protected void openfile()
		{
			// Callers read BoxFile after Run() returns to tell whether the open succeeded.
			BoxFile = PackedFile.Open(m_pathname, m_extractall) as BoxFile;
			CloseProgressBox();
		}
	}
}
