using System;
using System.Net;
using System.Threading;
using System.IO;

using EldaRix.Document;
using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.App.Files;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class InstallTemplateTask : AsynchronousTaskManager
	{
		/// <summary>
		/// Template file to install.
		/// </summary>
		protected DeviceTemplateFileIdentifier m_sourcetemplate;

		/// <summary>
		/// Device Template File Identifier to the template that is installed (if task is successful).
		/// </summary>
		public DeviceTemplateFileIdentifier InstalledTemplate;

		/// <summary>
		/// When true will return the ID of an existing installed template instead of an error if overwriting.
		/// </summary>
		protected bool m_returnexisting;

		/// <summary>
		/// Create the task.
		/// </summary>
		/// <param name="source">Template file to install.</param>
		public InstallTemplateTask(DeviceTemplateFileIdentifier source)
		{
			if(source == null)
			{
				throw new Exception("InstallTemplateTask() - with null source template.");
			}
			m_sourcetemplate = source;
			m_returnexisting = false;
		}

		/// <summary>
		/// With returnexisting true, an existing installed template's id is returned instead of an
		/// overwrite error.
		/// </summary>
		public InstallTemplateTask(DeviceTemplateFileIdentifier source, bool returnexisting)
		{
			if(source == null)
			{
				throw new Exception("InstallTemplateTask() - with null source template.");
			}
			m_sourcetemplate = source;
			m_returnexisting = returnexisting;
		}
		
		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_InstallingTemplate_Header");
		}
		
		protected override void run()
		{
			Thread workerthread = new Thread(installtemplate);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, Path.GetFileName(m_sourcetemplate.Path));
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
			
		}

		protected void installtemplate()
		{
			ApplicationFolderPosition position; string folderpath;
			// The file's folder position decides the source: online files are downloaded, and
			// every other position is installed as a network file.
			FileManager.GetPositionOfFile(m_sourcetemplate.Path, out position, out folderpath);
			if (position == ApplicationFolderPosition.Online)
			{
				// Create a web client
				WebClient client = new WebClient();
				this.InstalledTemplate = GarriNex.Core.InstallTemplateFromOnline(m_sourcetemplate, client, m_returnexisting);
				client.Dispose();
			}
			else
			{
				this.InstalledTemplate = GarriNex.Core.InstallTemplateFromNetwork(m_sourcetemplate, m_returnexisting);
			}

			// InstalledTemplate is null here if the install failed; callers check it after Run().
			CloseProgressBox();
		}
	}
}
