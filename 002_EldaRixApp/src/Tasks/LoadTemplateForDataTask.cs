using System;
using System.IO;
using System.Threading;

using EldaRix.Identifiers;
using EldaRix.EC3;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class LoadTemplateForDataTask : AsynchronousTaskManager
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
		protected object m_data;

		/// <summary>
		/// Create the task.
		/// </summary>
		/// <param name="templateid">Template to load.</param>
		/// <param name="data">Data to load the template for.</param>
		public LoadTemplateForDataTask(DeviceTemplateFileIdentifier templateid, object data)
		{
			// A null template id or null data is refused here, before the worker thread starts.
			if(templateid == null || data == null)
			{
				throw new Exception("LoadTemplateForDataTask() - with null template id or data.");
			}
			m_templateid = templateid;
			m_data = data;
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
		/// Runs on the worker thread. Template stays null if loading fails, and LoadedWithErrors is
		/// set either way.
		/// </summary>
		protected void loadtemplate()
		{
			bool witherrors;
			Template = GarriNex.Core.Templates.LoadTemplateForData(m_templateid, m_data, out witherrors);
			LoadedWithErrors = witherrors;
			CloseProgressBox();
		}
	}
}
