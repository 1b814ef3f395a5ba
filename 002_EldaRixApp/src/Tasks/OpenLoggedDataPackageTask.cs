using System.Threading;

using EldaRix.Logging;

namespace EldaRix.App.Tasks
{
	/// <summary>
	/// Task to open a logged data package.
	/// </summary>
	public class OpenLoggedDataPackageTask : AsynchronousTaskManager
	{
		/// <summary>
		/// Recorded data package file contained in file (if task is successful).
		/// </summary>
		public RecordedDataSet RecFile { get; protected set; }

		/// <summary>
		/// Shown in the dialog as the message and read on the worker thread.
		/// </summary>
		protected string m_pathname;

		/// <summary>
		/// Creates new File Task.
		/// </summary>
		/// <param name="pathname">File pathname to open.</param>
		public OpenLoggedDataPackageTask(string pathname)
			: base()
		{
			m_pathname = pathname;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_FileTask_OpenRecFile_Header");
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
		/// Runs on the worker thread. RecFile is left as Open returns it, so callers must check it
		/// for null.
		/// </summary>
		protected void openfile()
		{
			// The dialog is closed only after the result is stored, so RecFile can be read once
			// Run() returns.
			this.RecFile = RecordedDataSet.Open(m_pathname);
			CloseProgressBox();
		}
	}
}
