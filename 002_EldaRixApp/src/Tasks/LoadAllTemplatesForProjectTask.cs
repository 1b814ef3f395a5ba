/*
 * Loads the template of every device in a project on a background thread behind a progress dialog,
 * and sums up the outcome in Result. Devices with no template file are skipped. Each load shows
 * its template filename as the progress message.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using EldaRix.App.Files;
using EldaRix.Document;
using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.App.Projects;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class LoadAllTemplatesForProjectTask : AsynchronousTaskManager
	{
		public enum Status
		{
			None = 0, Success, LoadedWithErrors, FailedToLoad
		}

		public Project Project { get; protected set; }
		public Status Result { get; protected set; }

		public LoadAllTemplatesForProjectTask(Project p)
		{
			if(p == null)
			{
				throw new Exception("LoadAllTemplatesForProjectTask() - with no project.");
			}
			this.Project = p;
			this.Result = Status.None;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_LoadingTemplatesForProject_Header");
			TextDefaultInitialMessage = GarriNex.GetText("Str_LoadingTemplatesForProject_Initial");
		}

		protected override void run()
		{
			Thread workerthread = new Thread(loadtemplates);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, TextDefaultInitialMessage);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		protected void loadtemplates()
		{
			// Result only gets worse. Any failed load sets FailedToLoad, which a later load with
			// errors can't replace. LoadedWithErrors holds unless a later load fails. A project
			// with no templates ends as Success.
			this.Result = Status.Success;

			for (LinkedListNode<ProjectDeviceAssociation> node = this.Project.Devices.First; node != null; node = node.Next)
			{
				if (!String.IsNullOrEmpty(node.Value.TemplateFile))
				{
					bool witherrors;

					OnNewProgress(0, node.Value.TemplateFile);

					if (node.Value.LoadTemplateForProject(out witherrors) == null)
					{
						this.Result = Status.FailedToLoad;
					}
					else if (witherrors && this.Result != Status.FailedToLoad)
					{
						this.Result = Status.LoadedWithErrors;
					}
				}
			}
			CloseProgressBox();
		}
	}
}
