using System.Collections.Generic;

using EldaRix.Compression;
using EldaRix.Document;
using EldaRix.EC3;
using EldaRix.Identifiers;
using EldaRix.Logging;
using EldaRix.App.Projects;

namespace EldaRix.App.Tasks
{
	/// <summary>
	/// Task to open a logged data package.
	/// </summary>
	public class OpenAndInstallLoggedDataPackageTask : AsynchronousTaskManager
	{
		public enum Status
		{
			/// <summary>
			/// Only the first template failure is kept. Later failures do not overwrite it once
			/// Result has left Success.
			/// </summary>
			None = 0, Ready, Success, FailedToOpenFile, TemplateInstallFailed, TemplateLoadFailed, TemplateResolveFailed
		}

		/// <summary>
		/// File package result.
		/// </summary>
		public Status Result { get; protected set; }

		/// <summary>
		/// Recorded data package file contained in file (if task is successful).
		/// </summary>
		public RecordedDataSet RecFile { get; protected set; }

		/// <summary>
		/// Set to true if any templates are loaded with errors (can be indicative of wrong template, or incompatibility with E3+ frontend).
		/// Don't bother to check immediately after run() - wait for OnTransactionComplete() to be called.
		/// </summary>
		public bool TemplateLoadedWithErrors { get; protected set; }

		protected string m_pathname;

		/// <summary>
		/// Creates new Task.
		/// </summary>
		/// <param name="pathname">File pathname to open.</param>
		public OpenAndInstallLoggedDataPackageTask(string pathname)
			: base()
		{
			m_pathname = pathname;
			Result = Status.Ready;
			TemplateLoadedWithErrors = false;
		}

		/// <summary>
		/// Open the file, and install its critical templates.
		/// </summary>
		protected override void run()
		{
			// Reset here so a rerun does not keep errors from an earlier run.
			TemplateLoadedWithErrors = false;

			OpenLoggedDataPackageTask openrecfile = new OpenLoggedDataPackageTask(m_pathname);

			// Run() is called and RecFile is read straight after it, so the rest of this method
			// relies on Run() completing the open before it returns.
			openrecfile.Run();

			RecFile = openrecfile.RecFile;
			if(RecFile == null)
			{
				Result = Status.FailedToOpenFile;
				return;
			}

			// Set before the templates are processed, so a package with no package templates still
			// counts as a success.
			Result = Status.Success;

			// Only timelines of the first group are matched to templates.
			for(LinkedListNode<RecordedTimeline> node = RecFile.FirstGroup.Timelines.First; node != null; node = node.Next)
			{
				DeviceTemplateFileIdentifier templateid = RecFile.FirstGroup.GetTimelinePackageTemplate(node.Value);
				if(templateid != null)
				{
					InstallTemplateTask install = new InstallTemplateTask(templateid);
					install.Run();
					DeviceTemplateFileIdentifier instemplateid = install.InstalledTemplate;
					if(instemplateid != null)
					{
						LoadTemplateForDataTask task = new LoadTemplateForDataTask(instemplateid, node.Value);
						task.Run();
						// Combined with |= so one template loaded with errors keeps the flag set
						// for the whole package.
						TemplateLoadedWithErrors |= task.LoadedWithErrors;
						if(task.Template != null)
						{
							// A template that loaded but could not be synchronised with the
							// timeline counts as a resolve failure.
							if(!node.Value.SynchroniseWithTemplate(task.Template))
							{
								if(Result == Status.Success)
								{
									Result = Status.TemplateResolveFailed;
								}
							}
						}
						else
						{
							if(Result == Status.Success)
							{
								Result = Status.TemplateLoadFailed;
							}
						}
					}
					else
					{
						if(Result == Status.Success)
						{
							Result = Status.TemplateInstallFailed;
						}
					}
				}
			}
		}
	}
}
