/*
 * Links a loaded template to one device entry of a project, found by key. The constructor rejects
 * a null project, a key the project cannot resolve, or a null template. GetName and
 * IsInUseByConnectedDevice look up the device entry again by key on every call instead of keeping
 * it, so they reflect the project's current association. The template can later be replaced
 * through SetNewTemplate, but the project and key stay fixed.
 */
using System;
using System.IO;

using EldaRix.Identifiers;
using EldaRix.VirtualECUManagement;
using EldaRix.App.Projects;

namespace EldaRix.App.Templates
	{
	public class ProjectTemplateAssociation
		{
		public Project Project { get; protected set; }
		public string Key { get; protected set; }
		public LoadedTemplate LoadedTemplate { get; protected set; }

		#region Construction
		public ProjectTemplateAssociation(Project p, string key, LoadedTemplate template)
			{
			if(p == null) throw new Exception("ProjectTemplateAssociation() - with null project.");
			// The key is checked against the project before the template, so a bad key is reported
			// even when the template is also null.
			if(p.GetProjectDeviceAssociation(key) == null) throw new Exception("ProjectTemplateAssociation() - Device key is invalid.");
			if(template == null) throw new Exception("ProjectTemplateAssociation() - Template is null.");

			this.Project = p;
			this.Key = key;
			this.LoadedTemplate = template;			
			}
		#endregion

		#region Access
		public string GetName()
			{
			ProjectDeviceAssociation pda = this.Project.GetProjectDeviceAssociation(this.Key);

			string type =  Path.GetFileName(this.LoadedTemplate.Identifier.Path);
			string devicestring = null;

			// A device type not listed here leaves devicestring null, and string.Format renders
			// that as an empty string.
			switch(pda.DeviceType)
				{
				case ProjectDeviceType.Main: devicestring = GarriNex.GetText("Str_MainProjectECU"); break;
				case ProjectDeviceType.Auxillary: devicestring = GarriNex.GetText("Str_AuxillaryProjectECU"); break;
				case ProjectDeviceType.Arrayed: devicestring = GarriNex.GetText("Str_ArrayedProjectECU"); break;
				case ProjectDeviceType.Subsystem: devicestring = GarriNex.GetText("Str_SubsystemProjectECU"); break;
				}

			// For example, a Main device of model M gives the Str_TemplateFor text, then "M", then
			// the Str_MainProjectECU text, separated by spaces.
			return(string.Format("{0} {1} {2}", GarriNex.GetText("Str_TemplateFor"), pda.Model, devicestring)); 
			}

		public bool IsInUseByConnectedDevice
			{
			get
				{
				ProjectDeviceAssociation pda = this.Project.GetProjectDeviceAssociation(this.Key);
				return(pda.ECU.IsConnected);
				}
			}
		#endregion

		public bool SetNewTemplate(LoadedTemplate lt)
			{
			// A null template is refused and the current one is kept.
			if(lt == null) return(false);

			this.LoadedTemplate = lt;
			return(true);
			}
		}
	}
