/*
 * Runs a WPF window that lists the logged sessions ("spans") held by a data logger and turns a
 * chosen part of them into CSV reports. The spans come live from an ECU over a USB-CAN link, from
 * a zipped raw file, or from a folder of .raw files, depending on App.Mode. A span loader task
 * reports each span through callbacks that marshal onto the UI thread to fill Spans and set the
 * date pickers' limits. The user picks by session, by date/time or by time offset; each path
 * rebuilds m_loadspans and the load estimate with its change handlers detached. Saving loads one
 * span at a time: each finished data loader task starts the next span's task and merges its result
 * into the m_overall fields, and the last one shows a summary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Timers;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.USB;
using EldaRix.Identifiers;
using EldaRix.VirtualECUManagement;
using EldaRix.Logging.Onboard;
using EldaRix.App;
using EldaRix.App.Tasks;

namespace SDLogUtility
{
    public partial class MainWindow : Window
    {
        #region Dependancy Properties

        /// <summary>
        /// Text naming the data source: in online mode the virtual ECU's identifier and access
        /// path, otherwise the input path given on start-up.
        /// </summary>
        public static readonly DependencyProperty DataSourceTextProperty =
           DependencyProperty.Register("DataSourceText", typeof(string), typeof(MainWindow), new PropertyMetadata(null));
        public string DataSourceText
        {
            get { return (string)GetValue(DataSourceTextProperty); }
            set { SetValue(DataSourceTextProperty, value); }
        }

        /// <summary>
        /// Status line text: in online mode it reports a missing ECU or interface while retrying,
        /// then the ECU identifier, then the logger capacity.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), typeof(MainWindow), new PropertyMetadata(null));
        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        /// <summary>
        /// Upper bound for the progress value; the default of 1 with a value of 0 gives an empty
        /// bar, and both are reset to 1 and 0 whenever a scan or save finishes.
        /// </summary>
        public static readonly DependencyProperty ProgressMaxProperty =
            DependencyProperty.Register("ProgressMax", typeof(int), typeof(MainWindow), new PropertyMetadata(1));
        public int ProgressMax
        {
            get { return (int)GetValue(ProgressMaxProperty); }
            set { SetValue(ProgressMaxProperty, value); }
        }

        /// <summary>
        /// Current progress count, set from the span loader's done count cast to int.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(MainWindow), new PropertyMetadata(0));
        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Instruction or progress message shown with the progress values.
        /// </summary>
        public static readonly DependencyProperty ProgressTextProperty =
            DependencyProperty.Register("ProgressText", typeof(string), typeof(MainWindow), new PropertyMetadata(null));
        public string ProgressText
        {
            get { return (string)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        /// <summary>
        /// Sessions found by the span loader, one view model per span. The registered default is a
        /// single collection instance, and MainWindow_Loaded assigns a new collection before any
        /// span loader starts.
        /// </summary>
        public static readonly DependencyProperty SpansProperty =
            DependencyProperty.Register("Spans", typeof(ObservableCollection<Type3LoggerSpanViewModel>), typeof(MainWindow),
                new PropertyMetadata(new ObservableCollection<Type3LoggerSpanViewModel>()));
        public ObservableCollection<Type3LoggerSpanViewModel> Spans
        {
            get { return (ObservableCollection<Type3LoggerSpanViewModel>)GetValue(SpansProperty); }
            set { SetValue(SpansProperty, value); }
        }

        /// <summary>
        /// Size and estimated load time of the current selection, built by onselect; null when
        /// nothing is selected.
        /// </summary>
        public static readonly DependencyProperty LoadInfoTextProperty =
            DependencyProperty.Register("LoadInfoText", typeof(string), typeof(MainWindow), new PropertyMetadata(null));
        public string LoadInfoText
        {
            get { return (string)GetValue(LoadInfoTextProperty); }
            set { SetValue(LoadInfoTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// CAN ECU found by the device search in online mode; it stays null in the ZRaw and SD card
        /// modes, so every use of the serial number checks it first.
        /// </summary>
        protected MBECANDevice m_dev;
        /// <summary>
        /// USB interface behind m_dev; when the cast gives null, startuponline treats it as no
        /// interface and retries.
        /// </summary>
        protected MBEUSBDevice m_usbcan;
        /// <summary>
        /// Virtual ECU built from m_template and connected to m_dev. Online span scans, online data
        /// loads and the header debug task all read through it, and the Closing handler uses it to
        /// restart logging.
        /// </summary>
        protected VirtualECUDevice m_vecu;
        /// <summary>
        /// Packed raw file opened in ZRaw mode; its WorkingFolder serves as the folder of .raw
        /// files for both the span scan and the data load.
        /// </summary>
        protected ZRAWFile m_zrawfile;

        /// <summary>
        /// Logger size from the ECU's data logger properties: kilobytes are sectors / 2 and files
        /// are kilobytes / 64, so 131072 sectors give 65536 Kb and 1024 files.
        /// </summary>
        protected int m_nsectors;
        protected int m_nkbs;
        protected int m_nfiles;

        /// <summary>
        /// Template used to decode logged data; preloaded from App.TemplatePath when that file
        /// exists, otherwise chosen by device identifier in startuponline.
        /// </summary>
        protected Ec3Document m_template;

        /// <summary>
        /// Current span scan. Each rescan replaces it, and after a save it is started again if
        /// onclickupload cancelled it.
        /// </summary>
        protected Type3DiskLoggerSpanLoaderTask m_spanloader;
        /// <summary>
        /// Data loader for the span being saved now; loadcurrentspan replaces it once per span.
        /// </summary>
        protected Type3DiskLoggerDataLoaderTask m_loadertask;
        /// <summary>
        /// One-shot 1.5 s timers: one retries the ECU connection, the other restarts a failed span
        /// scan.
        /// </summary>
        private System.Timers.Timer m_resetconnecttimer;
        private System.Timers.Timer m_reloadspantimer;

        /// <summary>
        /// Earliest start and latest estimated end over all spans found. Starting a scan resets
        /// them to MaxValue and MinValue, so the first span sets both.
        /// </summary>
        protected DateTime m_earliestdatetime;
        protected DateTime m_latestdatetime;

        /// <summary>
        /// Kept across connection retries so each retry adds its searches to the same engine.
        /// </summary>
        private DeviceSearchEngine m_search;

        /// <summary>
        /// Spans chosen for saving. m_currentloadspanpos is non-null only while a save is running,
        /// and onclickupload uses that as its busy check.
        /// </summary>
        protected Type3LoggerSpanList m_loadspans;
        protected LinkedListNode<Type3LoggerSpan> m_currentloadspanpos;

        /// <summary>
        /// Settings from ReportSettingsDialog plus the start and end of the chosen range; the range
        /// is read again for every span of a save.
        /// </summary>
        protected Type3LoggerReportSettings m_reportsettings;

        /// <summary>
        /// Results merged over every span of one save and used for the final message. None, Success
        /// and None mean "nothing recorded yet" for the merge rule in loader_Progress and
        /// loader_LoadComplete.
        /// </summary>
        protected Type3DiskLoggerDataLoaderTask.Result m_overallloadresult;
        protected EldaRix.IO.SystemResult m_overallsystemresult;
        protected Type3LoggerData.DecodeResult m_overalldecoderesult;
        /// <summary>
        /// Files in the current span's range, then the running sum of finished spans, then the
        /// total for the whole save; together they give the overall progress.
        /// </summary>
        protected uint m_currentspansize;
        protected uint m_filesloaded;
        protected uint m_totalloadfiles;

        /// <summary>
        /// First and last file index of the range inside the current span, both inclusive.
        /// </summary>
        protected uint m_currentspanstart;
        protected uint m_currentspanend;

        /// <summary>
        /// CSV writer for the current span; EndWriting is called on it once the last span is done.
        /// </summary>
        protected Type3CSVReportGenerator m_generator;

        /// <summary>
        /// Timestamp folder name (yyyyMMdd-HHmmss) and its full path under App.OutputPath; one such
        /// folder is made per save.
        /// </summary>
        protected string m_outputfoldername;
        protected string m_outputpath;

        /// <summary>
        /// Temporary folder for raw data read during a save; deleted when the save finishes.
        /// </summary>
        protected string m_rawpath;
        /// <summary>
        /// Archive that collects raw files during a save, created only when the report settings ask
        /// for raw output, and saved to m_outputZRawPath at the end.
        /// </summary>
        protected ZRAWFile m_outputZRaw;
        protected string m_outputZRawPath;

        /// <summary>
        /// The selection handlers are kept as fields so that removeuserselectionhandlers can detach
        /// the same delegate instances that attachuserselectionhandlers added.
        /// </summary>
        protected System.Windows.Controls.SelectionChangedEventHandler m_listselchangeddelegate;
        protected System.Windows.Input.MouseButtonEventHandler m_listdoubleclickdelegate;
        protected System.Windows.RoutedPropertyChangedEventHandler<object> m_startdatechangedelegate;
        protected System.Windows.RoutedPropertyChangedEventHandler<object> m_enddatechangedelegate;
        protected System.Windows.RoutedPropertyChangedEventHandler<object> m_starttimechangedelegate;
        protected System.Windows.RoutedPropertyChangedEventHandler<object> m_endtimechangedelegate;

        /// <summary>
        /// Worker that runs CancelTasks off the UI thread; a new one is made for each cancel
        /// request.
        /// </summary>
        protected BackgroundWorker m_cancelthread;

        /// <summary>
        /// Header dump task started by the debug button; IsTaskRunning and CancelTasks include it.
        /// </summary>
        private Type3DiskLoggerSpanDebugTask m_debugtask;

        /// <summary>
        /// If InitializeComponent throws, the whole exception chain is written to a temporary file
        /// and the constructor goes on to hook Loaded and Closing anyway.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                String errorlogpath = Path.GetTempFileName();
                Exception ex1 = ex;
                using (StreamWriter errorwriter = File.CreateText(errorlogpath))
                {
                    // Walks the InnerException chain from the outermost exception inward and
                    // writes each one's ToString on its own line.
                    for (; ex1 != null; ex1 = ex1.InnerException)
                    {
                        errorwriter.WriteLine(ex1.ToString());
                    }
                    errorwriter.Flush();
                }
                System.Console.WriteLine("MainWindow Exception pushed to {0}", errorlogpath);
            }

            // Loaded drives all start-up work, so nothing is scanned before the window's controls
            // exist.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
        }

        /// <summary>
        /// While any task is alive, closing is refused and a background cancel starts, so the user
        /// has to close again once the tasks stop. Logging is restarted only when a virtual ECU was
        /// connected and App.RestartLogger is set.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsTaskRunning())
            {
                cancelinbackground();
                e.Cancel = true;
                return;
            }

            if (m_vecu != null)
            {
                if (App.RestartLogger)
                {
                    m_vecu.ECU.StartLogging();
                }
            }
        }

        /// <summary>
        /// Shows the library's progress dialog modally; ShowDialog blocks until the dialog closes.
        /// </summary>
        protected void beginprogressupdate(EldaRix.App.IProgressEventSource source, EldaRix.App.GenericProgressDialogSettings settings)
        {
            EldaRix.UX.CommonDialogs.GenericProgressDialog pd = new EldaRix.UX.CommonDialogs.GenericProgressDialog(source, settings);

            pd.ShowDialog();
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a caller on another thread waits here until the
        /// modal dialog has closed.
        /// </summary>
        protected void invokebeginprogressupdate(EldaRix.App.IProgressEventSource source, EldaRix.App.GenericProgressDialogSettings settings)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                beginprogressupdate(source, settings);
            }));
        }

        /// <summary>
        /// Installs the library hooks, adjusts the layout for offset mode, loads an explicit
        /// template, and then starts the span source chosen by App.Mode.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = string.Format("SD-Log Manager {0}", App.Version);

            // The library calls these hooks to open and close its progress dialog; opening is
            // routed to the UI thread and closing needs no work.
            EldaRix.App.GarriNex.BeginProgressUpdate = (x, y) =>
            {
                invokebeginprogressupdate(x, y);
            };
            EldaRix.App.GarriNex.EndProgressUpdate = () =>
           {
               // nothing req
           };

            // Any text lookup through this hook yields a single space, whatever key is asked for.
            EldaRix.App.GarriNex.GetText = (x) =>
            {
                return " ";
            };

            // The progress dialog asks through this hook before it cancels a running task.
            EldaRix.App.GarriNex.ShowStandardUserMessage = (message, information) =>
            {
                // Yes maps to OK and anything else to No; the message and information arguments
                // are not shown.
                return (MessageBox.Show("Cancel the running task?", "SD-Log Manager", MessageBoxButton.YesNo) == MessageBoxResult.Yes) ? UserMessageResponse.OK : UserMessageResponse.No;
            };

            // Offset mode works in time offsets from a session's start: the absolute date columns
            // and date pickers are removed or hidden, and the two time offset pickers are shown.
            if(App.IsOffsetDateTime)
            {
                (p_spanlist.View as GridView).Columns.Remove(p_startdatecolumn);
                (p_spanlist.View as GridView).Columns.Remove(p_enddatecolumn);
                this.p_startdate.Visibility = Visibility.Collapsed;
                this.p_startdate.IsEnabled = false;
                this.p_enddate.Visibility = Visibility.Collapsed;
                this.p_enddate.IsEnabled = false;
                this.p_starttime.Visibility = Visibility.Visible;
                this.p_endtime.Visibility = Visibility.Visible;
            }

            // Handlers are attached before the first span arrives, so the automatic selection made
            // in m_spanloader_NewSpan already updates the load estimate.
            attachuserselectionhandlers();

            Spans = new ObservableCollection<Type3LoggerSpanViewModel>();
            // A template file that exists is loaded up front; when it is missing, m_template stays
            // null and online mode picks a template from the device identifier.
            if (File.Exists(App.TemplatePath))
            {
                m_template = Ec3Document.FromEC2(App.TemplatePath);
                // A failed load returns before any span source is started and before the window is
                // maximized.
                if (m_template == null)
                {
                    MessageBox.Show("Failed to load specified template file.");
                    return;
                }
            }

            if (App.IsDebug)
            {
                this.p_loadheadersbutton.Visibility = Visibility.Visible;
                this.p_debugpanel.Visibility = Visibility.Visible;
            }

            // There is no default branch, so any other mode starts no scan at all.
            switch (App.Mode)
            {
                case ToolMode.ECU:
                    log(string.Format("Started in Online mode. CANSpeed={0}, OutPath={1}, Template={2}", App.CANSpeed.ToString(), App.OutputPath, App.TemplatePath));
                    startuponline();
                    break;

                case ToolMode.ZRaw:
                    log(string.Format("Started from ZRAW file. InPath={0}, OutPath={1}, Template={2}", App.Path, App.OutputPath, App.TemplatePath));
                    startupZraw();
                    break;

                case ToolMode.SDCard:
                    log(string.Format("Started from SD card folder. InPath={0}, OutPath={1}, Template={2}", App.Path, App.OutputPath, App.TemplatePath));
                    this.DataSourceText = App.Path;
                    startupoffline(App.Path, true);
                    break;
            }

            WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// Schedules one retry of startuponline after 1.5 s. A new timer is made on each failure,
        /// so retries repeat until a device and interface are both found.
        /// </summary>
        protected void startresetconnect()
        {
            m_resetconnecttimer = new System.Timers.Timer(1500);
            m_resetconnecttimer.AutoReset = false;
            m_resetconnecttimer.Elapsed += new ElapsedEventHandler(m_resetconnecttimer_Elapsed);
            m_resetconnecttimer.Start();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the retry is posted to the UI thread, where
        /// startuponline can set dependency properties.
        /// </summary>
        private void m_resetconnecttimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                startuponline();
            }));
        }

        /// <summary>
        /// Finds the USB-CAN ECU at App.CANSpeed, connects a virtual ECU through the template,
        /// reads the logger capacity and starts the online span scan. A missing device or interface
        /// leads to a retry instead of an error.
        /// </summary>
        protected void startuponline()
        {
            if (m_search == null)
            {
                m_search = new DeviceSearchEngine();
            }
            m_search.AddUSBSearch(false);
            m_search.AddAutoUSBCANSearch(1, App.CANSpeed, false, false);
            m_search.SearchOnce();
            m_search.SearchOnce();

            // Both failures below go through startresetconnect, so this method runs again every
            // 1.5 s until both m_dev and m_usbcan are set.
            m_dev = m_search.GetAcquiredCANECUDevice(1, App.CANSpeed, false);
            m_usbcan = null;
            if (m_dev != null)
            {
                m_usbcan = m_dev.GetInterface() as MBEUSBDevice;
            }

            if (m_dev == null)
            {
                StatusText = "No CAN Target ECU Found.";
                startresetconnect();
                return;
            }
            if (m_usbcan == null)
            {
                StatusText = "No CAN Interface Found.";
                startresetconnect();
                return;
            }

            StatusText = string.Format("ECU: {0}", m_dev.GetCurrentIdentifier());

            log(string.Format("ECU with Id {0} found.", m_dev.GetCurrentIdentifier()));

            if (m_template == null)
            {
                // Builds the list of templates from App.TemplatePath and asks for the best match
                // for the ECU's device class identifier; no match shuts the application down.
                DeviceTemplateFileList drefs = DeviceTemplateFileList.BuildDatabase(App.TemplatePath, null, true);
                DeviceClassIdentifier devid = DeviceClassIdentifier.TryMakeDeviceId(m_dev.GetCurrentIdentifier(), App.IsDebug);
                DeviceTemplateFileIdentifier refs = drefs.GetBestTemplateForDeviceId(devid);
                if (refs == null)
                {
                    MessageBox.Show("Failed to find a matching template file to decode the data.");
                    Application.Current.Shutdown();
                    return;
                }

                m_template = Ec3Document.FromEC2(refs.Path);
                if (m_template == null)
                {
                    MessageBox.Show("Failed to load the best matching template file.");
                    return;
                }
            }

            // This static flag is set before the virtual ECU is built and connected, and follows
            // App.IsDebug.
            VirtualECUDevice.AllowIntermediateIds = App.IsDebug;
            m_vecu = new VirtualECUDevice(m_template);
            m_vecu.Connect(m_dev, TimeSpan.Zero, App.IsDebug);
            DataSourceText = string.Format("{0} {1}", m_vecu.Identifier.ToString(), m_vecu.AccessPathName);

            byte maxsubframes;
            byte maxdata;
            byte booststep;
            byte typeI_flash_size;
            byte typeII_flash_size;
            ushort pages;
            uint sectors;

            // Only the sector count is used below; the other logger properties are read and then
            // ignored.
            m_vecu.ECU.GetDataLoggerProperties(out maxsubframes, out sectors, out maxdata, out booststep, out typeI_flash_size, out typeII_flash_size, out pages);

            m_nsectors = (int)sectors;
            m_nkbs = m_nsectors / 2;
            m_nfiles = m_nkbs / 64;

            // The format uses placeholders 1 to 3 only, so the identifier passed as argument 0
            // does not appear in the text.
            StatusText = string.Format("Logger Capacity = {1} Kb ({2} Files). Template: {3}", m_dev.GetCurrentIdentifier(), m_nkbs, m_nfiles, System.IO.Path.GetFileName(m_template.Pathname));

            // start loader to find spans
            m_spanloader = new Type3DiskLoggerSpanLoaderTask(m_vecu);
            // Bounds are reset before the scan so that the first reported span sets both of them.
            m_earliestdatetime = DateTime.MaxValue;
            m_latestdatetime = DateTime.MinValue;
            // All four callbacks come from the task and marshal to the UI thread on their own.
            m_spanloader.NewMessage += new Type3DiskLoggerTaskBase.LogDelegate(m_spanloader_NewMessage);
            m_spanloader.Progress += new Type3DiskLoggerTaskBase.ProgressDelegate(spanloader_Progress);
            m_spanloader.LoadComplete += new Action(m_spanloader_LoadComplete);
            m_spanloader.NewSpan += new Type3DiskLoggerSpanLoaderTask.NewSpanDelegate(m_spanloader_NewSpan);

            log("Starting span loader task.");
            m_spanloader.Start();
        }

        /// <summary>
        /// ZRaw mode opens the packed file and scans its working folder without subfolders; if the
        /// file cannot be opened, the application shuts down.
        /// </summary>
        protected void startupZraw()
        {
            this.DataSourceText = App.Path;

            m_zrawfile = EldaRix.Compression.PackedFile.Open<ZRAWFile>(App.Path, true);
            if (m_zrawfile == null)
            {
                MessageBox.Show("Failed to open the zipped raw-file, cannot continue.");
                Application.Current.Shutdown();
                return;
            }

            startupoffline(m_zrawfile.WorkingFolder, false);
        }

        /// <summary>
        /// Lists the sessions of the .raw files in a folder (with its subfolders when asked).
        /// </summary>
        protected void startupoffline(string folder, bool incsubfolders)
        {
            // Same wiring as the online scan, but the task reads .raw files from the folder; the
            // SD card mode passes true to include subfolders.
            m_spanloader = new Type3DiskLoggerSpanLoaderTask(folder, incsubfolders);
            m_earliestdatetime = DateTime.MaxValue;
            m_latestdatetime = DateTime.MinValue;
            m_spanloader.NewMessage += new Type3DiskLoggerTaskBase.LogDelegate(m_spanloader_NewMessage);
            m_spanloader.Progress += new Type3DiskLoggerTaskBase.ProgressDelegate(spanloader_Progress);
            m_spanloader.LoadComplete += new Action(m_spanloader_LoadComplete);
            m_spanloader.NewSpan += new Type3DiskLoggerSpanLoaderTask.NewSpanDelegate(m_spanloader_NewSpan);
            log("Starting span loader task.");
            m_spanloader.Start();
        }

        /// <summary>
        /// Forwards task messages to the debug console; log marshals to the UI thread itself.
        /// </summary>
        private void m_spanloader_NewMessage(string message)
        {
            log(message);
        }

        /// <summary>
        /// Schedules one rescan after 1.5 s; each failed scan makes a new timer, so rescans go on
        /// until one succeeds or is cancelled.
        /// </summary>
        protected void startreloadspantimer()
        {
            m_reloadspantimer = new System.Timers.Timer(1500);
            m_reloadspantimer.AutoReset = false;
            m_reloadspantimer.Elapsed += new ElapsedEventHandler(m_reloadspantimer_Elapsed);
            m_reloadspantimer.Start();
            log("Reload span timer.");
        }

        /// <summary>
        /// Runs the completion handling on the UI thread. Success resets the progress display to
        /// its idle state; the Cancel button is disabled whatever the result.
        /// </summary>
        private void m_spanloader_LoadComplete()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (m_spanloader.CurrentResult == Type3DiskLoggerSpanLoaderTask.Result.Success)
                {
                    ProgressValue = 0;
                    ProgressMax = 1;
                    ProgressText = "Select a date/time range or one or more sessions below and click Save to generate the log (CSV) file.";

                    log("Span load completed successfully.");
                }
                else
                {
                    // retry...
                    log(string.Format("Span loader task failed with result {0}", m_spanloader.CurrentResult.ToString()));
                    // A Cancelled scan was stopped on purpose (a save restarts it), so there is no
                    // retry. Any other result, an empty logger's included, rescans after 1.5 s.
                    if (m_spanloader.CurrentResult != Type3DiskLoggerSpanLoaderTask.Result.Cancelled)
                    {
                        startreloadspantimer();
                    }
                }
                p_cancelbutton.IsEnabled = false;
            }));
        }

        private void m_reloadspantimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread, so the rescan is posted to the UI thread, where Spans
            // and the task fields are changed.
            this.Dispatcher.BeginInvoke(new Action(() =>
           {
               // The rescan always reads from the ECU and starts over, so the list is filled again.
               this.Spans.Clear();
               // Uses m_vecu, so the rescan is an ECU scan in every mode; a new task object needs
               // all four handlers attached again.
               m_spanloader = new Type3DiskLoggerSpanLoaderTask(m_vecu);
               m_spanloader.NewMessage += new Type3DiskLoggerTaskBase.LogDelegate(m_spanloader_NewMessage);
               m_spanloader.Progress += new Type3DiskLoggerTaskBase.ProgressDelegate(spanloader_Progress);
               m_spanloader.LoadComplete += new Action(m_spanloader_LoadComplete);
               m_spanloader.NewSpan += new Type3DiskLoggerSpanLoaderTask.NewSpanDelegate(m_spanloader_NewSpan);
               m_spanloader.Start();
           }));
        }

        /// <summary>
        /// Adds each reported span to the list and widens the overall date bounds. The span with
        /// the latest end so far becomes the selection, which fires SelectionChanged and so
        /// onselectbysession. For example, spans ending at 10:00 and then 09:00 leave the 10:00
        /// span selected.
        /// </summary>
        private void m_spanloader_NewSpan(Type3LoggerSpan span)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    Type3LoggerSpanViewModel spanvm = new Type3LoggerSpanViewModel(span);
                    this.Spans.Add(spanvm);

                    if (span.EstimatedEndDateTime > m_latestdatetime)
                    {
                        m_latestdatetime = span.EstimatedEndDateTime;
                        // auto select last span
                        p_spanlist.SelectedItem = spanvm;
                    }
                    if (span.StartDateTime < m_earliestdatetime)
                    {
                        m_earliestdatetime = span.StartDateTime;
                    }

                    try
                    {
                        // The start picker's minimum and the end picker's maximum follow the
                        // bounds of all spans; the defaults show these bounds while a picker is
                        // empty. Any exception from the picker setters is dropped.
                        this.p_startdate.Minimum = m_earliestdatetime;
                        this.p_enddate.Maximum = m_latestdatetime;
                        this.p_startdate.DefaultValue = m_earliestdatetime;
                        this.p_enddate.DefaultValue = m_latestdatetime;
                        this.p_startdate.DisplayDefaultValueOnEmptyText = true;
                        this.p_enddate.DisplayDefaultValueOnEmptyText = true;
                    }
                    catch (Exception ex) {
                        ex.ToString();
                    }
                }
            ));
        }

        /// <summary>
        /// Casts the task's double totals to int for the progress properties and logs the file
        /// index in hexadecimal.
        /// </summary>
        private void spanloader_Progress(uint currentindex, double totaltodo, double totaldone)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ProgressMax = (int)totaltodo;
                ProgressValue = (int)totaldone;
                ProgressText = "Creating session list. Select a session and click save to generate Excel file.";
                log(string.Format("Loaded span at file {0:X}", currentindex));
            }));
        }

        /// <summary>
        /// Starts a save of m_loadspans: works out the range, asks for report settings, prepares
        /// the output and temporary folders and the optional archive, then loads the first span. It
        /// returns at once while a save is running or when nothing is selected.
        /// </summary>
        private void onclickupload()
        {
            if (m_currentloadspanpos != null)
            {
                return;
            }

            if (m_loadspans == null)
            {
                return;
            }
            if (m_loadspans.Count == 0)
            {
                return;
            }

            DateTime startdate;
            DateTime enddate;

            // In offset mode a single span's range is its start plus the picked offsets, with the
            // estimated end used when no end offset is set. A span starting at 08:00 with offsets
            // 00:10 and 00:40 gives 08:10 to 08:40. Several spans use their whole estimated range.
            if (App.IsOffsetDateTime)
            {
                if (m_loadspans.Count == 1)
                {
                    startdate = m_loadspans.First.Value.StartDateTime;
                    if (this.p_starttime.Value != null)
                    {
                        startdate += this.p_starttime.Value.Value;
                    }

                    enddate = m_loadspans.First.Value.EstimatedEndDateTime;
                    if (this.p_endtime.Value != null)
                    {
                        enddate = m_loadspans.First.Value.StartDateTime + this.p_endtime.Value.Value;
                    }
                }
                else
                {
                    m_loadspans.GetEstimatedDateTimeRange(out startdate, out enddate);
                }
            }
            else
            {
                // Outside offset mode the range is taken directly from the two date pickers.
                startdate = this.p_startdate.Value.Value;
                enddate = this.p_enddate.Value.Value;
            }

            // Closing the dialog without confirming returns before any state, folder or button has
            // been changed.
            ReportSettingsDialog dlg = new ReportSettingsDialog(m_loadspans);
            bool? result = dlg.ShowDialog();
            if (!(result ?? false))
            {
                return;
            }

            m_reportsettings = dlg.Settings;
            m_reportsettings.StartDateTime = startdate;
            m_reportsettings.EndDateTime = enddate;
            m_reportsettings.IsDebugMode = App.IsDebug;
            // In offset mode the report writes times as seconds from the start instead of absolute
            // dates.
            if (App.IsOffsetDateTime)
            {
                m_reportsettings.DateTimeType = Type3LoggerDateTimeReportType.SecondOffset;
            }

            // A new timestamp folder is created for each save, so earlier output is not
            // overwritten.
            m_outputfoldername = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            m_outputpath = Path.Combine(App.OutputPath, m_outputfoldername);
            if (!Directory.Exists(m_outputpath))
            {
                Directory.CreateDirectory(m_outputpath);
            }

            // This first generator supplies BaseFolder for the archive path below; loadcurrentspan
            // then makes a new generator for every span, the first one included.
            m_generator = new Type3CSVReportGenerator(m_reportsettings, App.Profile, Path.Combine(m_outputpath, App.IsOffsetDateTime ? m_loadspans.First.Value.SessionOnlyFilename : m_loadspans.First.Value.BaseFilename));
            if (m_dev != null)
            {
                m_generator.SerialNumber = m_dev.GetCurrentSerialNumberString();
            }

            // A span scan that has not passed is cancelled, so the data loader can use the ECU
            // link. loader_LoadComplete restarts it if its result is Cancelled.
            if (m_spanloader != null)
            {
                if (m_spanloader.CurrentResult != Type3DiskLoggerSpanLoaderTask.Result.Success)
                {
                    m_spanloader.Cancel();
                }
            }

            // Upload and the list stay disabled until loader_LoadComplete enables them again,
            // which stops a second save or a selection change during the load.
            p_uploadbutton.IsEnabled = false;
            p_cancelbutton.IsEnabled = true;
            p_spanlist.IsEnabled = false;

            // Files over the whole range across the selected spans; it is the denominator of the
            // progress shown in loader_Progress.
            m_totalloadfiles = m_loadspans.GetNumberOfFilesInRange(m_reportsettings.StartDateTime.Value, m_reportsettings.EndDateTime.Value);
            
            m_currentspansize = 0;
            m_filesloaded = 0;

            // A random temporary name with its dot turned into an underscore, plus an SDLOG
            // subfolder, keeps each save's raw data separate; the folder is deleted when the save
            // finishes.
            m_rawpath = Path.Combine(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName().Replace('.', '_')), "SDLOG");
            Directory.CreateDirectory(m_rawpath);

            m_outputZRaw = null;
            if (m_reportsettings.OutputRawFiles)
            {
                m_outputZRawPath = Path.Combine(m_generator.BaseFolder, string.Format("{0}.zraw", m_outputfoldername));
                m_outputZRaw = new ZRAWFile();
                m_outputZRaw.New();
            }

            // The merge rule treats these values as "nothing recorded", so the first result of the
            // save always replaces them.
            m_overallloadresult = Type3DiskLoggerDataLoaderTask.Result.None;
            m_overallsystemresult = EldaRix.IO.SystemResult.Success;
            m_overalldecoderesult = Type3LoggerData.DecodeResult.None;

            // Setting the position also marks the save as running for onclickupload's guard.
            m_currentloadspanpos = m_loadspans.First;

            p_progress.Minimum = 0;
            p_progress.Maximum = 100;
            // The bar stays indeterminate until loader_Progress reports that some file has been
            // loaded.
            p_progress.IsIndeterminate = true;

            loadcurrentspan();
        }

        /// <summary>
        /// Maps the report range to file indexes inside the current span and starts a data loader
        /// for them. The size counts both ends, so start 0x10 and end 0x14 load 5 files. The loader
        /// type depends on App.Mode: an ECU load reads over CAN into m_rawpath, while the others
        /// read the archive's working folder or App.Path.
        /// </summary>
        protected void loadcurrentspan()
        {
            m_currentspanstart = m_currentloadspanpos.Value.GetFileIncludingDateTime(m_reportsettings.StartDateTime.Value);
            m_currentspanend = m_currentloadspanpos.Value.GetFileIncludingDateTime(m_reportsettings.EndDateTime.Value);
            m_currentspansize = (m_currentspanend - m_currentspanstart) + 1; // should include end file

            // Each span gets its own CSV generator named after the span, using the session-only
            // name in offset mode.
            m_generator = new Type3CSVReportGenerator(m_reportsettings, App.Profile, Path.Combine(m_outputpath, App.IsOffsetDateTime ? m_currentloadspanpos.Value.SessionOnlyFilename : m_currentloadspanpos.Value.BaseFilename));
            if (m_dev != null)
            {
                m_generator.SerialNumber = m_dev.GetCurrentSerialNumberString();
            }

            switch (App.Mode)
            {
                case ToolMode.ECU:
                    m_loadertask = new Type3DiskLoggerDataLoaderTask(m_vecu, m_currentspanstart, m_currentspansize, m_reportsettings, m_template, App.Profile, m_generator, App.CANSpeed, m_rawpath, m_outputZRaw);
                    break;

                case ToolMode.ZRaw:
                    m_loadertask = new Type3DiskLoggerDataLoaderTask(m_zrawfile.WorkingFolder, m_currentspanstart, m_currentspansize, m_reportsettings, m_template, App.Profile, m_generator, false, m_outputZRaw);
                    break;

                case ToolMode.SDCard:
                    m_loadertask = new Type3DiskLoggerDataLoaderTask(App.Path, m_currentspanstart, m_currentspansize, m_reportsettings, m_template, App.Profile, m_generator, true, m_outputZRaw);
                    break;

                default:
                    // shouldn't occur!
                    m_loadertask = new Type3DiskLoggerDataLoaderTask(m_rawpath, m_currentspanstart, m_currentspansize, m_reportsettings, m_template, App.Profile, m_generator, false, m_outputZRaw);
                    break;
            }

            // The log handler is shared with the span loader; completion calls
            // loader_LoadComplete, which either starts the next span or ends the save.
            m_loadertask.Progress += new Type3DiskLoggerDataLoaderTask.ProgressDelegate(loader_Progress);
            m_loadertask.LoadComplete += new Action(loader_LoadComplete);
            m_loadertask.NewMessage += new Type3DiskLoggerTaskBase.LogDelegate(m_spanloader_NewMessage);
            m_loadertask.Start();

            log(string.Format("Start loading data with span start={0:X}, size={1}", m_currentspanstart, m_currentspansize));
        }

        /// <summary>
        /// Merges the finished span's results, then starts the next span that overlaps the range
        /// or, after the last one, finishes the save. Finishing closes the CSV, resets the UI,
        /// saves the optional archive, removes the temporary folder, shows the outcome and restarts
        /// a cancelled span scan.
        /// </summary>
        private void loader_LoadComplete()
        {
            // The whole span size is added, whatever the task really loaded, so the next span's
            // progress starts after this one.
            m_filesloaded += m_currentspansize;

            // save result or first error result for warning message...
            if ((m_overallloadresult == Type3DiskLoggerDataLoaderTask.Result.None) || (m_loadertask.CurrentResult != Type3DiskLoggerDataLoaderTask.Result.Success))
            {
                // Traced: Success, FailedToDecodeData, Success ends as FailedToDecodeData, because
                // a later Success never replaces a non-None value; two different failures end as
                // the later one.
                m_overallloadresult = m_loadertask.CurrentResult;
            }
            // Same rule as above for the ECU result: the first value is kept, and after that only
            // results other than Success replace it.
            if ((m_overallsystemresult == EldaRix.IO.SystemResult.Success) || (m_loadertask.LastECUResult != EldaRix.IO.SystemResult.Success))
            {
                m_overallsystemresult = m_loadertask.LastECUResult;
            }
            if ((m_overalldecoderesult == Type3LoggerData.DecodeResult.None) || (m_loadertask.LastDecodeResult != Type3LoggerData.DecodeResult.Done))
            {
                // For decoding, Done counts as the good result; any other decode result replaces
                // what was kept.
                m_overalldecoderesult = m_loadertask.LastDecodeResult;
            }

            // load next span?
            if ((m_currentloadspanpos != null) && (m_overallloadresult != Type3DiskLoggerDataLoaderTask.Result.ECUDataFailedToLoad) && (m_overallloadresult != Type3DiskLoggerDataLoaderTask.Result.Cancelled))
            {
                // An ECU load failure or a cancel stops the walk. Otherwise spans that do not
                // overlap the range are skipped, and the first one that does is loaded; its
                // completion comes back here.
                m_currentloadspanpos = m_currentloadspanpos.Next;
                while (m_currentloadspanpos != null)
                {
                    if (m_currentloadspanpos.Value.IncludesDateTimeRange(m_reportsettings.StartDateTime.Value, m_reportsettings.EndDateTime.Value))
                    {
                        loadcurrentspan();
                        return;
                    }

                    m_currentloadspanpos = m_currentloadspanpos.Next;
                }
            }

            // Closes the generator of the last span loaded; this runs only when no further span is
            // left to load.
            m_generator.EndWriting();
            
            // Gives the UI back to the user: the buttons and list are enabled again and the
            // progress display returns to its idle state.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    p_uploadbutton.IsEnabled = true;
                    p_cancelbutton.IsEnabled = false;
                    p_spanlist.IsEnabled = true;
                    ProgressValue = 0;
                    ProgressMax = 1;
                    ProgressText = "Select a date/time range or one or more sessions below and click Save to generate the log (CSV) file.";
                }));

            // done...
            m_currentloadspanpos = null;

            // After this point m_currentloadspanpos is null, so onclickupload accepts a new save.
            // The archive is compressed and written synchronously here, and a failure is only
            // traced.
            if (m_outputZRaw != null)
            {
                SavePackedFileTask<ZRAWFile> savezraw = new SavePackedFileTask<ZRAWFile>(m_outputZRaw, m_outputZRawPath, "SDLogUtility", App.Version, "Compressing raw file data...");
                savezraw.Run();
                if (!savezraw.Done)
                {
                    Trace.WriteLine("Failed to write ZRAW.");
                }
            }

            try
            {
                // Deletes the temporary raw folder with its contents; any failure is ignored and
                // leaves m_rawpath set.
                Directory.Delete(m_rawpath, true);
                m_rawpath = null;
            }
            catch
            {
                // doesn't matter if temp delete works...
            }

            // display results..
            bool passgeneratorpathtoexplorer = false;
            // Only the five listed results show a message; any other merged value, None included,
            // ends the save without one. Decode failures report Save Complete unless App.IsDebug
            // is set.
            switch (m_overallloadresult)
            {
                case Type3DiskLoggerDataLoaderTask.Result.Success:
                    MessageBox.Show("Save Complete.");
                    passgeneratorpathtoexplorer = true;
                    break;

                case Type3DiskLoggerDataLoaderTask.Result.ECUDataFailedToLoad:
                    MessageBox.Show(string.Format("ECU Failed to Load File with message {0}.", m_overallsystemresult.ToString()));
                    break;
                
                case Type3DiskLoggerDataLoaderTask.Result.FailedToDecodeData:
                    if (App.IsDebug)
                    {
                        MessageBox.Show(string.Format("One or more files failed to decode properly with message {0}. They may be data missing in the output.", m_overalldecoderesult.ToString()));
                    }
                    else
                    {
                        MessageBox.Show("Save Complete.");
                    }
                    passgeneratorpathtoexplorer = true;
                    break;

                case Type3DiskLoggerDataLoaderTask.Result.FailedToDecodeHeader:
                    if (App.IsDebug)
                    {
                        MessageBox.Show("One or more file headers failed to decode properly. They will be data missing in the output.");
                    }
                    else
                    {
                        MessageBox.Show("Save Complete.");
                    }
                    passgeneratorpathtoexplorer = true;
                    break;

                case Type3DiskLoggerDataLoaderTask.Result.Cancelled:
                    MessageBox.Show("User Cancelled.");
                    break;
            }
            // The output folder is opened only for Success and the two decode results, and only once
            // a generator exists.
            if (passgeneratorpathtoexplorer)
            {
                if (m_generator != null)
                {
                    // Starting the folder path as a process opens it in the shell's file browser.
                    Process.Start(m_outputpath);
                }
            }

            // onclickupload cancels a span scan that has not succeeded, so it is restarted here on
            // the same task object once the save is over.
            if (m_spanloader != null)
            {
                if (m_spanloader.CurrentResult == Type3DiskLoggerSpanLoaderTask.Result.Cancelled)
                {
                    m_spanloader.Start();
                }
            }
        }

        /// <summary>
        /// Converts the current span's loaded count into overall progress: m_filesloaded 10,
        /// totalloaded 3 and m_totalloadfiles 40 give "File 13 of 40 32.50%". It also merges
        /// results with the same rule as loader_LoadComplete, so failures are recorded during the
        /// load and not only at its end.
        /// </summary>
        private void loader_Progress(uint currentfile, double totalbytes, double totalloaded)
        {
            uint overallloaded = m_filesloaded + (uint)totalloaded;
            double percent = (overallloaded / (double)m_totalloadfiles) * 100.0;
            string text = string.Format("Loading / Decoding File {0} of {1} {2:F02}%", overallloaded, m_totalloadfiles, percent);

            this.Dispatcher.Invoke(new Action(() =>
           {
               ProgressText = text;
               // The bar leaves indeterminate mode once any file of the current span is loaded;
               // its maximum and value are then counted in files.
               if (totalloaded > 0)
               {
                   this.p_progress.IsIndeterminate = false;
               }
               p_progress.Maximum = (double)m_totalloadfiles;
               p_progress.Value = (double)overallloaded;
           }));
            
            // save result or first error result for warning message...
            if ((m_overallloadresult == Type3DiskLoggerDataLoaderTask.Result.None) || (m_loadertask.CurrentResult != Type3DiskLoggerDataLoaderTask.Result.Success))
            {
                m_overallloadresult = m_loadertask.CurrentResult;
            }
            if ((m_overallsystemresult == EldaRix.IO.SystemResult.Success) || (m_loadertask.LastECUResult != EldaRix.IO.SystemResult.Success))
            {
                m_overallsystemresult = m_loadertask.LastECUResult;
            }
            if ((m_overalldecoderesult == Type3LoggerData.DecodeResult.None) || (m_loadertask.LastDecodeResult != Type3LoggerData.DecodeResult.Done))
            {
                m_overalldecoderesult = m_loadertask.LastDecodeResult;
            }
        }

        /// <summary>
        /// Same save path as a double-click on the list.
        /// </summary>
        private void p_uploadbutton_Click(object sender, RoutedEventArgs e)
        {
            onclickupload();
        }

        /// <summary>
        /// Makes new delegate instances and keeps them in the fields, so the matching
        /// removeuserselectionhandlers call detaches exactly these.
        /// </summary>
        protected void attachuserselectionhandlers()
        {
            m_listselchangeddelegate = new System.Windows.Controls.SelectionChangedEventHandler(p_spanlist_SelectionChanged);
            m_listdoubleclickdelegate = new System.Windows.Input.MouseButtonEventHandler(p_spanlist_MouseDoubleClick);
            m_startdatechangedelegate = new System.Windows.RoutedPropertyChangedEventHandler<object>(p_startdate_ValueChanged);
            m_enddatechangedelegate = new System.Windows.RoutedPropertyChangedEventHandler<object>(p_enddate_ValueChanged);
            m_starttimechangedelegate = new System.Windows.RoutedPropertyChangedEventHandler<object>(p_starttime_ValueChanged);
            m_endtimechangedelegate = new System.Windows.RoutedPropertyChangedEventHandler<object>(p_endtime_ValueChanged);

            p_spanlist.SelectionChanged += m_listselchangeddelegate;
            p_spanlist.MouseDoubleClick += m_listdoubleclickdelegate;
            p_startdate.ValueChanged += m_startdatechangedelegate;
            p_enddate.ValueChanged += m_enddatechangedelegate;
            p_starttime.ValueChanged += m_starttimechangedelegate;
            p_endtime.ValueChanged += m_endtimechangedelegate;
        }

        /// <summary>
        /// The null checks let this run before the first attach; together with attach it brackets
        /// every change the code makes to the pickers or the list, so those changes do not start
        /// another selection pass.
        /// </summary>
        protected void removeuserselectionhandlers()
        {
            if (m_listselchangeddelegate != null)
            {
                p_spanlist.SelectionChanged -= m_listselchangeddelegate;
            }
            if (m_listdoubleclickdelegate != null)
            {
                p_spanlist.MouseDoubleClick -= m_listdoubleclickdelegate;
            }
            if (m_startdatechangedelegate != null)
            {
                p_startdate.ValueChanged -= m_startdatechangedelegate;
            }
            if (m_enddatechangedelegate != null)
            {
                p_enddate.ValueChanged -= m_enddatechangedelegate;
            }
            if (m_starttimechangedelegate != null)
            {
                p_starttime.ValueChanged -= m_starttimechangedelegate;
            }
            if (m_endtimechangedelegate != null)
            {
                p_endtime.ValueChanged -= m_endtimechangedelegate;
            }
        }

        /// <summary>
        /// Shows the selection size at 65536 bytes per file and a rough load time at 2, 3 or 5 s
        /// per file for 1 Mbit/s, 500 Kbit/s and 250 Kbit/s or any other speed. An empty list
        /// disables Upload and clears the text.
        /// </summary>
        protected void onselect(Type3LoggerSpanList spanlist, DateTime startdate, DateTime enddate)
        {
            if (spanlist.Count > 0)
            {
                uint nfiles = spanlist.GetNumberOfFilesInRange(startdate, enddate);
                StringBuilder load = new StringBuilder();
                load.Append("Selected ");
                load.Append(EldaRix.StringUtility.DataAmountToString(nfiles * 65536));
                load.Append(" (");
                load.Append(nfiles.ToString());
                load.Append(" files). ");

                double msec = 0.0;

                load.Append("Estimated load time ");
                switch (App.CANSpeed)
                {
                    case CANBaudRate.At1000kbps:
                        load.Append("@ 1 Mbits = ");
                        // Example: 100 files at 1 Mbit/s give 200000 ms, which is 0 hours and 3
                        // minutes, shown as "3 minutes".
                        msec = 2 * 1000 * nfiles;   // 2 secs per 64kb file
                        break;
                    case CANBaudRate.At500kbps:
                        load.Append("@ 500 Kbits = ");
                        msec = 3 * 1000 * nfiles;   // 3 secs per 64kb file
                        break;
                    case CANBaudRate.At250kbps:
                    default:
                        load.Append("@ 250 Kbits = ");
                        msec = 5 * 1000 * nfiles;   // 5 secs per 64kb file
                        break;
                }
                // Whole hours are taken off first and the rest is turned into whole minutes;
                // seconds are dropped. 1500 files at 250 Kbit/s give 7500000 ms, so 2 hours with
                // 300000 ms left, which is 5 minutes.
                long hrs = (long)(msec / 1000 / 60.0 / 60.0);
                msec -= (hrs * (60.0 * 60.0 * 1000));
                long mins = (long)(msec / 1000 / 60);

                // Exactly one minute uses the singular form, and under 60000 ms the text reads "<
                // 1 minute".
                if ((hrs > 0) || (mins > 0))
                {
                    string minutes;
                    if (hrs > 0)
                    {
                        minutes = string.Format("{0} hours : {1} minutes", hrs, mins);
                    }
                    else if (mins > 1)
                    {
                        minutes = string.Format("{0} minutes", mins);
                    }
                    else
                    {
                        minutes = string.Format("{0} minute", mins);
                    }
                    load.Append(minutes);
                }
                else
                {
                    load.Append("< 1 minute");
                }

                // The warning icon appears only from two whole hours upward, because the test is
                // hrs > 1.
                if (hrs > 1)
                {
                    p_timewarnicon.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    p_timewarnicon.Visibility = System.Windows.Visibility.Hidden;
                }

                LoadInfoText = load.ToString();

                p_uploadbutton.IsEnabled = true;
            }
            else
            {
                p_uploadbutton.IsEnabled = false;
                LoadInfoText = null;
            }
        }

        /// <summary>
        /// Rebuilds m_loadspans from the list's selected items in selection order, then sets the
        /// date pickers to the earliest start and latest estimated end. The offset pickers are
        /// enabled only for a single span with more than one file. Handlers are detached meanwhile,
        /// so setting the pickers does not call onselectbydatetime.
        /// </summary>
        protected void onselectbysession()
        {
            removeuserselectionhandlers();

            m_loadspans = new Type3LoggerSpanList(
                p_spanlist.SelectedItems.OfType<Type3LoggerSpanViewModel>().Select(x => x.Source));

            // With nothing selected the bounds stay MaxValue and MinValue; onselect then only
            // disables Upload and the pickers are cleared.
            DateTime startdate = DateTime.MaxValue;
            DateTime enddate = DateTime.MinValue;
            if (m_loadspans.Count > 0)
            {
                for (LinkedListNode<Type3LoggerSpan> listitem = m_loadspans.First; listitem != null; listitem = listitem.Next)
                {
                    Type3LoggerSpan span = listitem.Value;

                    if (span.StartDateTime < startdate)
                    {
                        startdate = span.StartDateTime;
                    }
                    if (span.EstimatedEndDateTime > enddate)
                    {
                        enddate = span.EstimatedEndDateTime;
                    }
                }
            }

            onselect(m_loadspans, startdate, enddate);

            try
            {
                // The opposite limits are cleared before the new values are set, so the values are
                // not held back by the limits of the earlier selection.
                this.p_startdate.Maximum = null;
                this.p_enddate.Minimum = null;

                if (m_loadspans.Count > 0)
                {
                    this.p_startdate.Value = startdate;
                    this.p_enddate.Value = enddate;

                    this.p_startdate.Maximum = enddate;
                    this.p_enddate.Minimum = startdate;
                }
                else
                {
                    this.p_startdate.Value = null;
                    this.p_enddate.Value = null;
                }

                bool timeoffsetsenabled = false;
                if (m_loadspans.Count == 1)
                {
                    if (m_loadspans.First.Value.NumberFiles > 1)
                    {
                        // Offsets run from zero to the span's estimated duration, which is also
                        // the start offset's upper limit.
                        this.p_starttime.Value = new TimeSpan(0, 0, 0);
                        this.p_endtime.Value = m_loadspans.First.Value.EstimatedDuration;
                        this.p_starttime.IsEnabled = true;
                        this.p_endtime.IsEnabled = true;
                        timeoffsetsenabled = true;
                    }
                }

                if (!timeoffsetsenabled)
                {
                    this.p_starttime.Value = null;
                    this.p_endtime.Value = null;
                    this.p_starttime.IsEnabled = false;
                    this.p_endtime.IsEnabled = false;
                }
                else
                {
                    this.p_starttime.Maximum = m_loadspans.First.Value.EstimatedDuration;
                    this.p_endtime.Minimum = TimeSpan.Zero;
                }
            }
            catch
            {
            }

            // Exceptions from the picker setters are dropped, and handlers are attached again on
            // every path through the method.
            attachuserselectionhandlers();
        }

        /// <summary>
        /// Selects every span that overlaps the picked date range, in the order of Spans, and makes
        /// that list m_loadspans. It returns without change until both pickers hold a value.
        /// </summary>
        protected void onselectbydatetime()
        {
            if (this.p_startdate.Value == null || this.p_enddate.Value == null)
            {
                return;
            }

            removeuserselectionhandlers();

            DateTime startdate = this.p_startdate.Value.Value;
            DateTime enddate = this.p_enddate.Value.Value;

            // Clearing and refilling the selection here does not call onselectbysession, because
            // the handlers are detached.
            p_spanlist.SelectedItems.Clear();
            m_loadspans = new Type3LoggerSpanList();

            for (int i = 0; i < Spans.Count; i++)
            {
                if (Spans[i].Source.IncludesDateTimeRange(startdate, enddate))
                {
                    p_spanlist.SelectedItems.Add(Spans[i]);
                    m_loadspans.AddLast(Spans[i].Source);
                }
            }

            onselect(m_loadspans, startdate, enddate);

            if (p_spanlist.SelectedItems.Count > 0)
            {
                p_spanlist.ScrollIntoView(p_spanlist.SelectedItems[0]);
            }

            try
            {
                // Each picker is limited by the other's value, so the start cannot be moved past
                // the end or the end before the start.
                this.p_startdate.Maximum = enddate;
                this.p_enddate.Minimum = startdate;

                bool timeoffsetsenabled = false;
                if (m_loadspans.Count == 1)
                {
                    if (m_loadspans.First.Value.NumberFiles > 1)
                    {
                        // Offsets are measured from the single span's start: a span starting at
                        // 08:00 with the range 08:15 to 08:45 gives offsets 00:15 and 00:45.
                        this.p_starttime.Value = startdate - m_loadspans.First.Value.StartDateTime;
                        this.p_endtime.Value = enddate - m_loadspans.First.Value.StartDateTime;
                        this.p_starttime.IsEnabled = true;
                        this.p_endtime.IsEnabled = true;
                        timeoffsetsenabled = true;
                    }
                }

                if (!timeoffsetsenabled)
                {
                    this.p_starttime.Value = null;
                    this.p_endtime.Value = null;
                    this.p_starttime.IsEnabled = false;
                    this.p_endtime.IsEnabled = false;
                }
                else
                {
                    this.p_starttime.Maximum = m_loadspans.First.Value.EstimatedDuration;
                    this.p_endtime.Minimum = TimeSpan.Zero;
                }
            }
            catch 
            {
            }

            attachuserselectionhandlers();
        }

        /// <summary>
        /// Turns the two offsets into an absolute range on one span: the selected span, or the
        /// first in Spans when none is selected. It needs both offsets and at least one span.
        /// </summary>
        protected void onselectbytimeoffset()
        {
            if (this.p_starttime.Value == null || this.p_endtime.Value == null)
            {
                return;
            }
            if (this.Spans.Count < 1)
            {
                return;
            }

            removeuserselectionhandlers();

            TimeSpan starttimeoffset = this.p_starttime.Value.Value;
            TimeSpan endtimeoffset = this.p_endtime.Value.Value;

            Type3LoggerSpanViewModel selspanvm = p_spanlist.SelectedItem as Type3LoggerSpanViewModel;
            Type3LoggerSpan span;
            if (selspanvm != null)
            {
                span = selspanvm.Source;
            }
            else
            {
                selspanvm = Spans.First();
                span = Spans.First().Source;
            }

            p_spanlist.SelectedItems.Clear();
            m_loadspans = new Type3LoggerSpanList();
            m_loadspans.AddLast(span);

            // Start 08:00 with offsets 00:10 and 00:40 gives the range 08:10 to 08:40.
            DateTime startdate = span.StartDateTime + starttimeoffset;
            DateTime enddate = span.StartDateTime + endtimeoffset;

            onselect(m_loadspans, startdate, enddate);

            // The chosen span is selected again after the clear; the handlers are still detached,
            // so this does not call onselectbysession.
            p_spanlist.SelectedItem = selspanvm;
            p_spanlist.ScrollIntoView(selspanvm);

            try
            {
                // Keeps the two offsets at least one second apart: offsets 00:10 and 00:40 give a
                // start maximum of 00:39 and an end minimum of 00:11.
                this.p_starttime.Maximum = this.p_endtime.Value - TimeSpan.FromSeconds(1);
                this.p_endtime.Minimum = this.p_starttime.Value + TimeSpan.FromSeconds(1);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            attachuserselectionhandlers();
        }

        private void p_spanlist_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs the session selection through the dispatcher, which is synchronous when the
            // handler is already on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    onselectbysession();
                }));
        }

        private void p_spanlist_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click saves the current selection straight away; onclickupload's own guards
            // apply.
            onclickupload();
        }

        private void p_startdate_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            onselectbydatetime();
        }

        private void p_enddate_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            onselectbydatetime();
        }

        private void p_starttime_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            onselectbytimeoffset();
        }

        private void p_endtime_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            onselectbytimeoffset();
        }

        #region Cancel

        /// <summary>
        /// Ignored when no task is alive.
        /// </summary>
        private void p_cancelbutton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsTaskRunning())
            {
                return;
            }

            cancelinbackground();
        }

        /// <summary>
        /// Cancels on a BackgroundWorker so the UI stays responsive; the bar shows indeterminate
        /// and Cancel stays disabled until the worker completes.
        /// </summary>
        protected void cancelinbackground()
        {
            p_progress.IsIndeterminate = true;
            p_cancelbutton.IsEnabled = false;
            m_cancelthread = new BackgroundWorker();
            m_cancelthread.DoWork += new DoWorkEventHandler(m_cancelthread_DoWork);
            m_cancelthread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_cancelthread_RunWorkerCompleted);
            m_cancelthread.RunWorkerAsync();
        }

        /// <summary>
        /// True while the span scan, the data loader or the header debug task is alive.
        /// </summary>
        public bool IsTaskRunning()
        {
            if (m_spanloader != null)
            {
                if (m_spanloader.IsAlive)
                {
                    return true;
                }
            }
            if (m_loadertask != null)
            {
                if (m_loadertask.IsAlive)
                {
                    return true;
                }
            }
            if (m_debugtask != null)
            {
                if (m_debugtask.IsAlive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// RunWorkerCompleted is raised on the thread that started the worker, here the UI thread,
        /// so the controls can be set directly.
        /// </summary>
        private void m_cancelthread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            p_progress.IsIndeterminate = false;
            p_cancelbutton.IsEnabled = true;
        }

        private void m_cancelthread_DoWork(object sender, DoWorkEventArgs e)
        {
            CancelTasks();
        }

        /// <summary>
        /// Calls Cancel only on tasks that are still alive; each task then ends on its own and
        /// reports through its usual completion path.
        /// </summary>
        protected void CancelTasks()
        {
            if (m_spanloader != null)
            {
                if (m_spanloader.IsAlive)
                {
                    m_spanloader.Cancel();
                }
            }
            if (m_loadertask != null)
            {
                if (m_loadertask.IsAlive)
                {
                    m_loadertask.Cancel();
                }
            }
            if (m_debugtask != null)
            {
                if (m_debugtask.IsAlive)
                {
                    m_debugtask.Cancel();
                }
            }
        }

        #endregion

        #region Debug Buttons
        /// <summary>
        /// While a task runs, this button only cancels it. Otherwise it asks for a CSV file and
        /// starts a task that writes span headers through the virtual ECU to that file.
        /// </summary>
        private void p_loadheadersbutton_Click(object sender, RoutedEventArgs e)
        {
            if (IsTaskRunning())
            {
                cancelinbackground();
                return;
            }

            SaveFileDialog diag = new SaveFileDialog();
            diag.Filter = "Comma Seperated Value files (*.csv)|*.csv";
            if (!string.IsNullOrEmpty(App.OutputPath))
            {
                diag.InitialDirectory = App.OutputPath;
            }
            bool? result = diag.ShowDialog();
            if (!(result ?? false))
            {
                return;
            }

            m_debugtask = new Type3DiskLoggerSpanDebugTask(m_vecu, diag.FileName);
            m_debugtask.Progress += new Type3DiskLoggerSpanDebugTask.ProgressDelegate(debug_Progress);
            p_cancelbutton.IsEnabled = true;
            m_debugtask.Start();
        }

        /// <summary>
        /// Shows header progress, for example 25 of 100 as 25.00%, and disables Cancel when the
        /// done count reaches the total.
        /// </summary>
        private void debug_Progress(uint currentindex, double totaltodo, double totaldone)
        {
            uint loaded = (uint)totaldone;
            double percent = (loaded / totaltodo) * 100.0;
            string text = string.Format("Loading Header {0} of {1} {2:F02}%", loaded, totaltodo, percent);

            this.Dispatcher.Invoke(new Action(() =>
            {
                ProgressText = text;
                p_progress.Maximum = totaltodo;
                p_progress.Value = (double)loaded;
                if (totaldone == totaltodo)
                {
                    p_cancelbutton.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Can be called from any thread: it appends the message to the debug console on the UI
        /// thread and scrolls to the newest entry.
        /// </summary>
        private void log(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
               {
                   p_debugconsole.Items.Add(message);
                   p_debugconsole.Items.MoveCurrentToLast();
                   p_debugconsole.ScrollIntoView(p_debugconsole.Items.CurrentItem);
               }));
        }

        /// <summary>
        /// Writes every debug console entry as one line of the chosen file.
        /// </summary>
        private void p_savelogbutton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog diag = new SaveFileDialog();
            diag.Filter = "Text file (*.txt)|*.txt|Comma Seperated Value files (*.csv)|*.csv";
            bool? result = diag.ShowDialog();
            if (!(result ?? false))
            {
                return;
            }

            StreamWriter writer = new StreamWriter(diag.FileName);
            for (int i = 0; i < p_debugconsole.Items.Count; i++)
            {
                writer.WriteLine((string)p_debugconsole.Items[i]);
            }
            writer.Close();
        }
        #endregion

        #region Date/Time Pre-Set Buttons

        /// <summary>
        /// Sets the date range to the last span of time before the latest end, clamped to the
        /// earliest start: a latest end of 12:00 and 30 minutes give 11:30, or 11:45 if nothing
        /// starts earlier. onselectbydatetime then applies it and attaches the handlers again.
        /// </summary>
        protected void selectendpreset(TimeSpan timespan)
        {
            removeuserselectionhandlers();

            DateTime endtime = m_latestdatetime;
            DateTime starttime = (m_latestdatetime - timespan);
            if (starttime < m_earliestdatetime)
            {
                starttime = m_earliestdatetime;
            }

            // Limits are cleared first so the new values are not held back by limits from the
            // earlier selection.
            this.p_startdate.Maximum = null;
            this.p_enddate.Minimum = null;
            this.p_startdate.Value = starttime;
            this.p_enddate.Value = endtime;
            this.p_selpresetbutton.IsOpen = false;

            onselectbydatetime();
        }

        private void p_selpresetbutton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the preset menu; each entry below closes it through selectendpreset.
            this.p_selpresetbutton.IsOpen = true;
        }

        /// <summary>
        /// Each preset passes its own length to selectendpreset; the day preset uses 24 hours.
        /// </summary>
        private void p_sel_last5min_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromMinutes(5));
        }
        private void p_sel_last15min_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromMinutes(15));
        }
        private void p_sel_last30min_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromMinutes(30));
        }
        private void p_sel_last1hour_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromHours(1));
        }
        private void p_sel_last6hours_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromHours(6));
        }
        private void p_sel_last12hours_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromHours(12));
        }
        private void p_sel_lastday_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromHours(24));
        }
        private void p_sel_last3days_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromDays(3));
        }
        private void p_sel_last7days_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromDays(7));
        }
        private void p_sel_last14days_Click(object sender, RoutedEventArgs e)
        {
            selectendpreset(TimeSpan.FromDays(14));
        }

        #endregion
    }
}
