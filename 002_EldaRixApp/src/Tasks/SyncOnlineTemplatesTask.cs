using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;

using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.Document;
using EldaRix.App.Files;

namespace EldaRix.App.Tasks
{
	/// <summary>
	/// Task to search template files.
	/// </summary>
	public class SyncOnlineTemplatesTask : AsynchronousTaskManager
	{
		/// <summary>
		/// Device Class Identifier to search.
		/// </summary>
		protected DeviceClassIdentifier m_deviceid;

		/// <summary>
		/// Best template found and installed (if task is successful).
		/// </summary>
		public DeviceTemplateFileIdentifier BestTemplate { get; protected set; }

		/// <summary>
		/// Text to display while searching files on network.
		/// </summary>
		public string TextSearchingNetworkMessage { get; set; }

		/// <summary>
		/// Text to display while downloading index files from online.
		/// </summary>
		public string TextDownloadingIndexMessage { get; set; }

		/// <summary>
		/// Create the task.
		/// </summary>
		/// <param name="deviceid">Device Class Identifier to search for.</param>
		public SyncOnlineTemplatesTask(DeviceClassIdentifier deviceid)
		{
			// Checked here because the worker threads use the id without checking it.
			if(deviceid == null)
			{
				throw new Exception("SyncOnlineTemplateTask() - Device id is null.");
			}
			m_deviceid = deviceid;
		}
		
		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextSearchingNetworkMessage = GarriNex.GetText("Str_SyncOnlineTemplatesTask_SearchingNetwork");
			TextDownloadingIndexMessage = GarriNex.GetText("Str_SyncOnlineTemplatesTask_DownloadingIndexFiles");
		}
		
		protected override void run()
		{
			BestTemplate = null;

			Thread workerthread = new Thread(getnetworktemplate);
			workerthread.IsBackground = true;
			// Forwards template progress to this task's dialog. The handler is never removed, so
			// each run adds another handler.
			GarriNex.Core.Templates.Progress += new NewGenericProgressDelegate(Templates_Progress);
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextSearchingNetworkMessage, null);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
			// Network folders are searched first; the online search only runs if nothing was found
			// and installed there.
			if(BestTemplate != null)
			{
				return;
			}

			workerthread = new Thread(getonlinetemplate);
			workerthread.IsBackground = true;
			settings = new GenericProgressDialogSettings(
				TextDownloadingIndexMessage, null);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		void Templates_Progress(double currentunits, string progressmessage)
		{
			OnNewProgress(currentunits, progressmessage);
		}

		protected void getnetworktemplate()
		{
			DeviceTemplateFileIdentifier bestinstalled = GarriNex.Core.Templates.GetBestTemplateFromNetworkFoldersForDevice(m_deviceid);
			if(bestinstalled != null)
			{
				BestTemplate = GarriNex.Core.InstallTemplateFromNetwork(bestinstalled, false);
			}
			CloseProgressBox();
		}
		
		/// <summary>
		/// Runs on the worker thread. One WebClient is shared by every index download and by the
		/// final install.
		/// </summary>
		protected void getonlinetemplate()
		{
			// Create a web client we can use for all files
			WebClient client = new WebClient();

			// First download all index files into a list of snapshots
			LinkedList<ApplicationFileFolder> onlinefolders = GarriNex.Core.Files.GetApplicationFolderList(
				ApplicationFileType.AllTemplates, ApplicationFolderPosition.Online);
			LinkedList<FolderSnapshot> folderlist = new LinkedList<FolderSnapshot>();
			int count = 0;
			for(LinkedListNode<ApplicationFileFolder> node = onlinefolders.First; node != null; node = node.Next)
			{
				// Progress counts folders from 1 for the user, so the second of three folders
				// shows "2 of 3".
				OnNewProgress(count, String.Format("{0} {1} of {2}", TextDownloadingIndexMessage, count + 1, onlinefolders.Count));
				try
				{
					// Download the index
					String filepathname = String.Format("{0}/index.xml", node.Value.FolderUri);
					String savepathname = Path.GetTempFileName();
					// Each index goes to its own temporary file.
					client.DownloadFile(filepathname, savepathname);

					// Read the index
					FolderSnapshot s = XmlFiler<FolderSnapshot>.Read(savepathname);
					if(s != null)
					{
						// A snapshot is used only after PostRead has run on it.
						s.PostRead();
						folderlist.AddLast(s);
					}

					// Remove the temp file
					System.IO.File.Delete(savepathname);
				}
				catch
				{
					// Nothing to do - this folder does not have its own index file
				}
				// The count goes up even when a folder fails, so progress still reaches the total.
				count++;
			}

			DeviceTemplateFileIdentifier bestonline = GarriNex.Core.Templates.GetBestTemplateFromOnlineFoldersForDevice(
				folderlist, m_deviceid);
			if(bestonline != null)
			{
				BestTemplate = GarriNex.Core.InstallTemplateFromOnline(bestonline, client, false);
			}

			// The client is disposed only after the install that uses it has finished.
			client.Dispose();
			
			CloseProgressBox();
		}

	}
}
