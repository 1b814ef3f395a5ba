using System;
using System.Collections.Generic;
using System.IO;

using System.Linq.Expressions;

using EldaRix.VirtualECUManagement;
using EldaRix.ViewModel;
using EldaRix.ViewModel.EC3;

using EldaRix.App.Projects;

namespace EldaRix.App.Views
	{
	/// <summary>A basic view manager that supports loading tabbed views for a project.</summary>
	public class ViewManager : DataViewModelBase
		{
		/// <summary>
		/// -1 means no view is selected; otherwise it is the position among the attached children.
		/// </summary>
		public ViewModelProperty<int> CurrentViewIndex { get; protected set; }

		#region Construction
		public ViewManager(IVirtualECUServer dataserver) : base(dataserver)
			{
			// Views are read through the project manager, so it has to exist first.
			if(GarriNex.Core.Projects == null) throw new Exception("ViewManager() - You must create an instance of project manager before making the view manager.");

			this.defineproperties();
			}
		#endregion

		#region Properties
		private void defineproperties()
			{
			this.CurrentViewIndex = AddProperty<int>(()=>this.CurrentViewIndex, -1);			
			}
		#endregion


		#region Load and Close Project Views
		public void CloseAllViews()
			{
			this.CurrentViewIndex.Value = -1;
			this.RemoveAllChildren();
			}

		/// <summary>
		/// Returns false when there is no project or when any view reference fails to open. Views
		/// that do open are still attached.
		/// </summary>
		public virtual bool LoadAllCurrentProjectViews()
			{
			#region Close Any Open View and check for a current project
			this.CloseAllViews();
			if(!GarriNex.Core.Projects.HasCurrentProject) return(false);
			#endregion 
			
			ViewModelBase viewmodel;
			bool bret = true;
			
			string path;
			// i counts only the views that were attached, so vindex matches the position among
			// the attached children.
			int i = 0;
			int vindex = -1;

			for( LinkedListNode<ProjectViewFileReference> llnp = GarriNex.Core.Projects.CurrentProject.Views.First; llnp != null; llnp=llnp.Next )
				{
				#region Initialize current file reference
				path = llnp.Value.FullPathname;
				viewmodel = null;
				#endregion 

				#region Open internal / external view					
				// Viewer does not need the file to exist because its an internal reference to a loaded view file.
				if(llnp.Value.Location == ProjectViewLocation.Internal)
					{
					viewmodel = this.openkeyedview(path);
					}
				else if(File.Exists(path))
					{
					switch(llnp.Value.ViewType)
						{
						case ProjectViewType.DashboardView: viewmodel = this.opendashboardview(path); break;
						}
					}		
				#endregion 

				#region Adds VM if valid				
				if(viewmodel != null)
					{
					AttachChild(viewmodel);

					// If the project has a current view defined, select it
					if(GarriNex.Core.Projects.CurrentProject.CurrentView != null)
						{
						if(llnp.Value.IsSameView(GarriNex.Core.Projects.CurrentProject.CurrentView)) vindex = i;
						}
					i++;
					}
				#endregion

				bret &= (viewmodel != null);
				}

			#region Set Index, default is tab 1
			// With no saved current view, or none that opened, the first tab is selected, even if
			// no views were attached.
			if(vindex == -1) vindex = 0;

			this.CurrentViewIndex.Value = vindex;
			#endregion
			
			return(bret);
			}
		#endregion

		#region Open External Views

		/// <summary>
		/// The base version opens nothing, so dashboard references fail unless overridden.
		/// </summary>
		protected virtual ViewModelBase opendashboardview(string pathname)
			{
			return(null);
			}
		#endregion

		#region Open Internal Views
		/// <summary>
		/// The base version opens nothing; derived managers resolve internal keys.
		/// </summary>
		protected virtual ViewModelBase openkeyedview(string key) 
			{
			return(null);
			}
		#endregion
		}
	}
