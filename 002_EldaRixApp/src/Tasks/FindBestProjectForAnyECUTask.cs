/*
 * Collects the projects that match any ECU in a list, running the search on a background thread
 * behind a progress dialog. The user project folder is loaded once, and each ECU's current
 * identifier is matched against that set. Results are merged into Projects without duplicates.
 * Result reads Ready until the worker runs, then NotFound unless at least one ECU matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using EldaRix.App.Projects;
using EldaRix.App.Files;
using EldaRix.IO;
using EldaRix.Identifiers;

namespace EldaRix.App.Tasks
{
	// =================================================================
	/// <summary>
	/// Task to find projects for an ECU.
	/// </summary>
	public class FindBestProjectForAnyECUTask<T> : AsynchronousTaskManager where T : Project
	{
		public enum Status
		{
			None = 0, Ready, Success, NotFound
		}

		protected LinkedList<Device> m_ecus;

		// --------------------------------------------------------
		public Status Result { get; protected set; }

		public LinkedList<T> Projects { get; protected set; }

		// --------------------------------------------------------
		/// <summary>
		/// Create the task.
		/// </summary>
		/// <param name="ecus">ECUs to find projects for.</param>
		public FindBestProjectForAnyECUTask(LinkedList<Device> ecus)
		{
			// Null and empty lists are refused here, so the worker has at least one ECU to check.
			if(ecus == null)
			{
				throw new Exception("FindBestProjectForAnyECUTask() - list of ECUs is null.");
			}

			if(ecus.Count < 1)
			{
				throw new Exception("FindBestProjectForAnyECUTask() - list of ECUs is empty.");
			}

			m_ecus = ecus;
			Result = Status.Ready;
			Projects = new LinkedList<T>();
		}
		
		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_FindBestProject_Header");
			TextDefaultInitialMessage = GarriNex.GetText("Str_FindBestProject_Initial");
		}
		
		protected override void run()
		{
			Thread workerthread = new Thread(dotask);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, TextDefaultInitialMessage);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}
		
		protected void dotask()
		{
			// Reset on every run so results from an earlier run don't carry over.
			Projects = new LinkedList<T>();

			Result = Status.NotFound;

			// Rather than querying the network once for each ECU, load all projects now in case multiple ones can be used
			LinkedList<T> allprojects = GarriNex.Core.Projects.GetAllProjects<T>(
				GarriNex.Core.Files.GetDefaultApplicationFolder(ApplicationFileType.Project, ApplicationFolderPosition.User).FolderUri, true);
			// With no projects at all the task ends as NotFound without asking any ECU.
			if(allprojects.Count == 0)
			{
				CloseProgressBox();
				return;
			}

			for(LinkedListNode<Device> ecunode = m_ecus.First; ecunode != null; ecunode = ecunode.Next)
			{
				// A failure on one ECU only skips that ECU; Projects and Result keep what earlier
				// ECUs gave.
				try
				{
					DeviceClassIdentifier id = new DeviceClassIdentifier(ecunode.Value.GetCurrentIdentifier());
					LinkedList<T> projects = GarriNex.Core.Projects.GetMatchingProjectsForDevice<T>(id, allprojects);
					if(projects.Count > 0)
					{
						for(LinkedListNode<T> node = projects.First; node != null; node = node.Next)
						{
							// Contains compares with Equals, so a project that matches several
							// ECUs is listed once, at the position of its first match.
							if (!Projects.Contains(node.Value))
							{
								Projects.AddLast(node.Value);
							}
						}
						// Once set, Success is never taken back by later ECUs that match nothing.
						Result = Status.Success;
					}
				}
				catch
				{
					// Something wrong with this ECU - don't let that one break all the others
				}
			}
			CloseProgressBox();
		}
	}
}
