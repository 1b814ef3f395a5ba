using System;
using System.IO;
using System.Threading;

using EldaRix.Identifiers;
using EldaRix.EC3;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class LoadTemplateForDeviceTask : AsynchronousTaskManager
	{
		/// <summary>
		/// Loaded template (if successful).
		/// </summary>
		public Ec3Document Template { get; protected set; }

		/// <summary>
		/// Set to true if the template is loaded with errors (can invdicate a wrong a template, additoinal data that the frontend does not recognise,
		/// or an interoperability issue).
		/// </summary>
		public bool LoadedWithErrors { get; protected set; }

		protected DeviceTemplateFileIdentifier m_templateid;
		protected DeviceClassIdentifier m_deviceid;

		/// <summary>
		/// Create the task.
		/// </summary>
		/// <param name="templateid">Template to load.</param>
		/// <param name="deviceid">Device to load the template for.</param>
		public LoadTemplateForDeviceTask(DeviceTemplateFileIdentifier templateid, DeviceClassIdentifier deviceid)
		{
			// Both ids are needed: the template path names the dialog and both are passed to the
			// loader.
			if(templateid == null || deviceid == null)
			{
				throw new Exception("LoadTemplateForDeviceTask() - with null template id or device id.");
			}
			m_templateid = templateid;
			m_deviceid = deviceid;
		}
		
		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_LoadingTemplate_Header");
		}
		
		protected override void run()
		{
			Thread workerthread = new Thread(loadtemplate);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, Path.GetFileName(m_templateid.Path));
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
			
		}
		
		/// <summary>
		/// Runs on the worker thread. Template stays null if loading fails, and the dialog closes
		/// either way.
		/// </summary>
		protected void loadtemplate()
		{
			bool witherrors;
			Template = GarriNex.Core.Templates.LoadTemplateForDevice(m_templateid, m_deviceid, out witherrors);
			LoadedWithErrors = witherrors;
			CloseProgressBox();
		}
	}
}
