/*
 * Saves a packed file to disk on a worker thread while a progress dialog is shown. The constructor
 * stores the file, path and app details and sets the dialog text. run builds a background thread
 * for dotask and hands it to the dialog settings. dotask records the save result in Done and then
 * closes the dialog.
 */
using System;
using System.IO;
using System.Threading;

using EldaRix.Compression;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Saves a packed file in a background task while showing progress
    /// </summary>
    public class SavePackedFileTask<T>: AsynchronousTaskManager where T:PackedFile
    {
        public T File
        {
            get; private set;
        }
        public string Pathname
        {
            get; private set;
        }
        public bool Done
        {
            get; private set;
        }
        public string Message
        {
            get; private set;
        }
        public string App
        {
            get; private set;
        }
        public string AppVersion
        {
            get; private set;
        }
        public SavePackedFileTask(T file, string pathname, string app, string appversion, string message)
        {
            // Only the file is checked; pathname, app, version and message may be null.
            if (file == null)
                throw new ArgumentNullException("File not supplied");

            File = file;
            Pathname = pathname;
            App = app;
            AppVersion = appversion;
            Message = message;
            TextDefaultTitle = "Archiving";
            TextDefaultInitialHeader = "Archiving";
            TextDefaultInitialMessage = Message;
        }

        protected override void loaddefaulttext()
        {
            // The base defaults are loaded first so the archiving title, header and message set
            // after them take effect.
            base.loaddefaulttext();
            TextDefaultTitle = "Archiving";
            TextDefaultInitialHeader = "Archiving";
            TextDefaultInitialMessage = Message;
        }

        protected override void run()
        {
            Thread thread = new Thread(new ThreadStart(dotask));
            // A background thread does not keep the process alive once the main threads end.
            thread.IsBackground = true;

            GenericProgressDialogSettings settings = new GenericProgressDialogSettings(TextDefaultInitialHeader, TextDefaultInitialMessage, false);
            settings.WorkerThread = thread;
            ShowProgress(settings);
        }

        protected void dotask()
        {
            try
            {
                Done = PackedFile.SaveAll<T>(File, Pathname, App, AppVersion);
            }
            catch
            {
                // Any exception is swallowed and shows only as Done being false.
                Done = false;
            }
            finally
            {
                // This runs after both success and failure, so the dialog is always closed.
                CloseProgressBox();
            }
        }
    }
}
