/*
 * Opens a box file and installs the template and/or ECU code it carries, as chosen by the
 * FilesToInstall flags. The box is opened with all contents extracted. A template is copied beside
 * its extracted copy under its own filename, handed to InstallTemplateTask and then deleted. Code
 * is copied into the user ECU software sources folder. Each target path must resolve inside its
 * folder, and a failure in the template part is swallowed so the code part still runs.
 */
using System;
using System.IO;
using System.Threading;

using EldaRix.Compression;
using EldaRix.Identifiers;
using EldaRix.EC3;
using EldaRix.App.Files;
using EldaRix.App.Projects;

namespace EldaRix.App.Tasks
{
	public class InstallFilesFromBoxFileTask : AsynchronousTaskManager
	{
		[Flags]
		public enum FilesToInstall
		{
			None = 0x00,
			Template = 0x01,
			Code = 0x02
		}

		protected String m_boxfilepathname;
		protected FilesToInstall m_filestoinstall;
		/// <summary>
		/// For templates this is passed as !m_overwrite, so an existing install is returned when
		/// overwriting isn't allowed. For code it is the File.Copy overwrite flag.
		/// </summary>
		protected bool m_overwrite;

		public InstallFilesFromBoxFileTask(String pathname, FilesToInstall filestoinstall, bool overwrite)
			: base()
		{
			m_boxfilepathname = pathname;
			m_filestoinstall = filestoinstall;
			m_overwrite = overwrite;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_InstallFilesFromBoxFile_Header");
		}

		protected override void run()
		{
			Thread workerthread = new Thread(installfiles);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, Path.GetFileName(m_boxfilepathname));
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		protected void installfiles()
		{
			// Open the box file
			OpenBoxFileTask openboxtask = new OpenBoxFileTask(m_boxfilepathname, true);
			openboxtask.Run();

			if (openboxtask.BoxFile != null)
			{
				// Install any included templates
				if ((m_filestoinstall & FilesToInstall.Template) == FilesToInstall.Template && openboxtask.BoxFile.ContainsTemplate)
				{
					try
					{
						// Extract the template file to its original filename
						String extractfolder = Path.GetDirectoryName(openboxtask.BoxFile.TemplateExtractedPath);
						String newfilepath = Path.Combine(extractfolder, openboxtask.BoxFile.TemplateFilename);
						// Stops a TemplateFilename with .. segments, or a rooted one, from writing
						// outside the extract folder. Path.Combine returns a rooted second part
						// unchanged, so the check is needed.
						if (isinsidefolder(extractfolder, newfilepath))
						{
							// Without overwrite, an existing file of that name throws here and the
							// template is skipped.
							File.Copy(openboxtask.BoxFile.TemplateExtractedPath, newfilepath);

							// Make a template id
							DeviceTemplateFileIdentifier id = DeviceTemplateFileIdentifier.TryMakeTemplateId(newfilepath);
							if (id != null)
							{
								// Install it
								InstallTemplateTask installtask = new InstallTemplateTask(id, !m_overwrite);
								installtask.Run();
							}

							// Remove the extracted file - we need to keep the boxfile itself
							File.Delete(newfilepath);
						}
					}
					catch
					{
					}
				}

				// Extract any included code
				if ((m_filestoinstall & FilesToInstall.Code) == FilesToInstall.Code && openboxtask.BoxFile.ContainsCode)
				{
					ApplicationFileFolder folder = GarriNex.Core.Files.GetDefaultApplicationFolder(
						ApplicationFileType.ECUSofwareSources, ApplicationFolderPosition.User);
					if (folder != null)
					{
						String newfilepath = Path.Combine(folder.FolderUri, openboxtask.BoxFile.CodeFilename);
						try
						{
							if (isinsidefolder(folder.FolderUri, newfilepath))
							{
								File.Copy(openboxtask.BoxFile.CodeExtractedPath, newfilepath, m_overwrite);
							}
						}
						catch
						{
						}
					}
				}
			}
			CloseProgressBox();
		}

		private static bool isinsidefolder(String folder, String pathname)
		{
			// The folder gets exactly one trailing separator, so C:\data matches C:\data\x.bin but
			// not C:\database\x.bin. An empty folder means the current directory, and the
			// comparison ignores case.
			String basepath = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(pathname).StartsWith(basepath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
