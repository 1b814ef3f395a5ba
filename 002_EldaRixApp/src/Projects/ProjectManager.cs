/*
 * Manages the single current project and finds project files on disk. LoadCurrentProject reads a
 * file through Project.Load<T> and swaps the result in only if loading succeeded: the old project
 * is unloaded first, raising ProjectUnloaded, then ProjectLoaded fires. GetAllProjects loads every
 * matching file in a folder, and the device and sort helpers filter or reorder those lists. The
 * device-lookup methods forward to the current project and return null when there is none.
 */
using System.Collections.Generic;
using System.IO;

using EldaRix.Identifiers;
using EldaRix.VirtualECUManagement;
using EldaRix.Collections;
using EldaRix.App.Files;


namespace EldaRix.App.Projects
	{
	public class ProjectManager
		{
		#region Events
    public event CommonVoidDelegate ProjectLoaded;
    public event CommonVoidDelegate ProjectUnloaded;
		#endregion

		#region Project Properties
		public Project CurrentProject { get; protected set; }

		public string CurrentProjectFolder
			{
			get
				{
				if(this.CurrentProject == null) return(null);

				return(this.CurrentProject.ProjectFolder);
				}
			}

		public bool HasCurrentProject
			{
			get
				{
				return(this.CurrentProject != null);
				}
			}
		#endregion

		#region Construction
		public ProjectManager()
			{
			}
		#endregion
		
		#region Set Current Project Access and Load/Save
		public Project LoadCurrentProject<T>(string pathname) where T : Project
			{
			Project newp = Project.Load<T>(pathname);

			// If the file cannot be loaded, the current project and its ECU associations stay as
			// they were, and neither event fires.
			if(newp == null) return(null);

			// Unloading before assignment disassociates the old project's ECUs and raises
			// ProjectUnloaded before ProjectLoaded, so handlers see the events in that order.
			this.UnloadCurrentProject();
			this.CurrentProject = newp;

			if(ProjectLoaded != null) ProjectLoaded();

			return(this.CurrentProject);
			}
		#endregion

		#region Get List of Projects
		public LinkedList<T> GetAllProjects<T>(string folder, string extension, bool includesubfolders) where T : Project
			{
			LinkedList<T> retlist = new LinkedList<T>();

			string pattern = "*";
			// For example, an extension of ".prj" gives the pattern "*.prj", while a null or empty
			// extension keeps "*" and tries every file in the folder.
			if(!string.IsNullOrEmpty(extension)) pattern = string.Format("*{0}", extension);
			
			// Exceptions from Directory.GetFiles, such as for a missing folder, are not caught
			// here and reach the caller.
			string[] files = Directory.GetFiles(folder, pattern, includesubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly );
			foreach(string filename in files)
				{
				T p = Project.Load<T>(filename);

				// Files that Project.Load<T> returns null for are skipped, so the list holds only
				// the projects that loaded.
				if(p != null) retlist.AddLast(p);
				}

			return(retlist);
			}
		
		public LinkedList<T> GetAllProjects<T>(string folder, bool includesubfolders) where T : Project
			{
			return(this.GetAllProjects<T>(folder, FileManager.ProjectFileExtension, includesubfolders));
			}
		#endregion

		#region Sort Project List By Last Saved Time
		public SortedLinkedList<Project> SortProjectsByLastUpdateTime(LinkedList<Project> projects)
			{
			// The order comes from the SortedLinkedList as items are added, not from this loop. A
			// null input gives an empty list.
			SortedLinkedList<Project> retprojects = new SortedLinkedList<Project>(false);
			if(projects == null) return(retprojects);

			for(LinkedListNode<Project> llnp=projects.First; llnp != null; llnp=llnp.Next)
				{
				retprojects.Add(llnp.Value);
				}

			return(retprojects);
			}
		#endregion

		#region Get List of Projects Associated With a Particular Device
		public LinkedList<T> GetMatchingProjectsForDevice<T>(DeviceClassIdentifier identifier, LinkedList<T> projectlist) where T : Project
			{
			LinkedList<T> retlist = new LinkedList<T>();

			// A null identifier or list gives an empty result rather than an exception.
			if(identifier == null || projectlist == null) return(retlist);

			for(LinkedListNode<T> llnp = projectlist.First; llnp != null; llnp=llnp.Next)
				{
				T p = llnp.Value;

				// The filter tests only the project's main device, and matching projects keep
				// their input order.
				if(p.MatchesMainDevice(identifier))
					{
					retlist.AddLast(llnp.Value);
					}
				}

			return(retlist);			
			}
		
		public LinkedList<T> GetMatchingProjectsForDevice<T>(DeviceClassIdentifier identifier, string folder, string extension, bool includesubfolders) where T : Project
			{
			// This overload loads every project in the folder first, then filters them, so each
			// file is fully loaded even if it does not match.
			LinkedList<T> prjlist = this.GetAllProjects<T>(folder, extension, includesubfolders);

			return(this.GetMatchingProjectsForDevice<T>(identifier, prjlist));
			}

		public LinkedList<T> GetMatchingProjectsForDevice<T>(DeviceClassIdentifier identifier, string folder, bool includesubfolders) where T : Project
			{
			return(this.GetMatchingProjectsForDevice<T>(identifier, folder, FileManager.ProjectFileExtension, includesubfolders));
			}		
		#endregion

		#region Get Project Device Associations
		public ProjectDeviceAssociation GetCurrentProjectDeviceAssociation(string key)
			{
			if(this.CurrentProject == null) return(null);

			return(this.CurrentProject.GetProjectDeviceAssociation(key));
			}

		public VirtualECUDevice GetCurrentProjectECUDevice(string key)
			{
			if(this.CurrentProject == null) return(null);

			return(this.CurrentProject.GetProjectECUDevice(key));
			}

		public VirtualECUDevice GetCurrentProjectMainECUDevice()
			{
			if(this.CurrentProject == null) return(null);

			return(this.CurrentProject.GetProjectMainECUDevice());
			}
		#endregion

		#region Current Project Unloading
		public void UnloadCurrentProject()
			{
			if(this.CurrentProject != null) 
				{
				// Handlers of ProjectUnloaded run after the ECUs are disassociated but while
				// CurrentProject is still set, so they can still read it. The property is cleared
				// afterwards.
				this.CurrentProject.DisassociateAllECUs();
				if(ProjectUnloaded != null) ProjectUnloaded();
				}

			this.CurrentProject = null;
			}
		#endregion
		}
	}
