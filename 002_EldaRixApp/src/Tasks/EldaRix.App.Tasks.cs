using System;
using System.Linq;
using EldaRix.Data;
using EldaRix.IO;
using EldaRix.VirtualECUManagement;
using System.Threading;
using EldaRix.App.Settings;

namespace EldaRix.App.Tasks
{
    #region Abstract Asynchronous Task Manager

    /// <summary>
    /// Base class for all data-loading, downloading and managing tasks, which may take some time (of the order of seconds).
    /// The interface to the user of these processes should have them running in a separate thread
    /// so that the GUI remains responsive. This class implements the management of a task that will run
    /// inside an internally or externally created thread (controlled by the UI entity) and communicate progress events to
    /// the main thread.
    /// </summary>
    public abstract class AsynchronousTaskManager : IProgressEventSource
    {
        #region Constructor / Destructor
        /// <summary>
        /// Initialises a base AynchronousTaskManager object. All child classes must begin their constructor with a call to this constructor.
        /// </summary>
        public AsynchronousTaskManager()
        {
            // This virtual call runs before any derived constructor body, so an override must not
            // depend on fields that the derived constructor sets.
            loaddefaulttext();
        }
        #endregion

        #region Protected members
        /// <summary>
        /// This function does the work of the asynchronous task, making use of any internal data. This function
        /// is typically called from a threaded entry point which is created at the same time as the object.
        /// </summary>
        protected abstract void run();

        /// <summary>
        /// Loads the default texts used by this task when opening progress windows.
        /// </summary>
        protected virtual void loaddefaulttext()
        {
            // Unlike the derived texts, this value is a text key and is not passed through
            // GetText.
            TextDefaultTitle = "Str_GenericProgress_DefaultTitle";
        }
        
        /// <summary>
        /// Flag to indicate that a process progress box has been initialised but not closed.
        /// </summary>
        protected bool m_progressinitialised;
        /// <summary>
        /// Flag to indicate that a progress box associated with this object is indeterminate
        /// (i.e. the range of process time is not known, so the box should show continual progress)
        /// </summary>
        protected bool m_progressindeterminate;
        #endregion

        #region Public Entries

        /// <summary>
        /// Default title text to be used by the object when opening progress windows, loaded on construction.
        /// </summary>
        public string TextDefaultTitle { get; set; }
        /// <summary>
        /// Default header text to be used by the object when opening progress windows, loaded on construction.
        /// </summary>
        public string TextDefaultInitialHeader { get; set; }
        /// <summary>
        /// Default status message to be used by the object when opening progress windows, loaded on construction.
        /// </summary>
        public string TextDefaultInitialMessage { get; set; }
        /// <summary>
        /// Default status message to be used by the object when reporting progress in progress windows, loaded on construction.
        /// </summary>
        public string TextDefaultProgressMessage { get; set; }

        /// <summary>
        /// Allows a progress box to be opened, labelled according to specified settings. This function is adaptive, use it to open AND change progress.
        /// </summary>
        /// <param name="settings">Settings defining how the progress box should appear</param>
        public void ShowProgress(GenericProgressDialogSettings settings)
        {
            // The first call opens the dialog. Later calls only raise ResetProgress, so the
            // indeterminate flag stays as set by the first call until CloseProgressBox.
            if (!m_progressinitialised)
            {
                m_progressinitialised = true;
                m_progressindeterminate = settings.ProgressIsIndeterminate;
                GarriNex.BeginProgressUpdate(this, settings);
            }
            else
            {
                OnResetProgress(settings);
            }
        }
        /// <summary>
        /// Closes a progress box associated with this object.
        /// </summary>
        public void CloseProgressBox()
        {
            // Ends the UI progress first and then raises FinishProgress, and only then clears the
            // flag, so the next ShowProgress opens a new dialog.
            GarriNex.EndProgressUpdate();
            OnFinishProgress();
            m_progressinitialised = false;
        }
        /// <summary>
        /// Event handler, called when associated progress box sends a signal that the user hits the cancel
        /// button. This function opens a secondary, short lived thread which runs a function that should safely and quickly
        /// stop the current asynchronous execution and close the progress box.
        /// </summary>
        public void UserCancelledProgress()
        {
            // The cancel work runs on its own background thread so the button handler returns at
            // once and does not block the UI while the transaction stops.
            Thread stopper = new Thread(usercancel);
            stopper.Name = "LANVATO-AsyncTaskStopper";
            stopper.IsBackground = true;
            stopper.Start();
        }
        /// <summary>
        /// Function which handles cancelling the current functions as a result of a user pressing the cancel
        /// button on the progress box. Note that this function is .NET thread-safe, because it is encapsulated
        /// in a thread which opens with or after the button press event.
        /// </summary>
        protected virtual void usercancel()
        {
            //Some Async events can set their own usercancel events, but the default is to close the progress box
            CloseProgressBox();
        }

        /// <summary>
        /// Event that is fired when a task needs to reset the progress window (may contain new title / message)
        /// </summary>
        public event ResetGenericProgressDelegate ResetProgress;
        /// <summary>
        /// Event that is fired when progress is updated in the task, gives progress range and current progress
        /// </summary>
        public event NewGenericProgressDelegate NewProgress;
        /// <summary>
        /// Event that is fired when an asynchrnous event finishes and the progress window can be closed
        /// </summary>
        public event CommonVoidDelegate FinishProgress;

        /// <summary>
        /// Fires ResetProgress() event
        /// </summary>
        /// <param name="settings">containing title / messages for the progress window</param>
        protected void OnResetProgress(GenericProgressDialogSettings settings)
        {
            if (ResetProgress != null) ResetProgress(settings);
        }
        /// <summary>
        /// Fires NewProgress() event
        /// </summary>
        /// <param name="currentprogress">Provides a number representing current progress.</param>
        /// <param name="progressmessage">Provides a message indicating what the task is currently doing.</param>
        public void OnNewProgress(double currentprogress, string progressmessage)
        {
            if (NewProgress != null) NewProgress(currentprogress, progressmessage);
        }
        /// <summary>
        /// Fires FinishProgress() event
        /// </summary>
        protected void OnFinishProgress()
        {
            // Copying the delegate to a local would close the window between the null check and
            // the call where another thread unsubscribes.
            if (FinishProgress != null) FinishProgress();
        }

        /// <summary>
        /// Runs the main asynchronous execution code of this class
        /// </summary>
        public virtual void Run()
        {
            run();
        }
        /// <summary>
        /// Creates a thread dedicated to the asynchronous execution of this class, and starts the thread
        /// </summary>
        public virtual void RunThreaded()
        {
            // A foreground thread, so a running task keeps the process alive until Run returns.
            // Run is used so that a derived class's handling, such as ECUCommunicationsTask.Run, applies.
            Thread work = new Thread(new ThreadStart(Run));
            work.Start();
        }
        #endregion
    }
    #endregion

    #region ECU Communications Base Task

    /// <summary>
    /// Class representing any asynchronous communications access to an ECU, this class handles
    /// the refreshing and resumption of background communications, configuration of the Virtual ECU analyser,
    /// and providing initialised controls.
    /// </summary>
    public abstract class ECUCommunicationsTask : AsynchronousTaskManager
    {
        #region Protected Members

        /// <summary>
        /// Virtual ECU used during communications, ensure to create it with ECU.DataStore = false otherwise the static one will be loaded.
        /// </summary>
        protected VirtualECUDevice m_virtualecu;
        /// <summary>
        /// Stores the state of communications when this task was resumed, (fatal or active.)
        /// </summary>
        protected EldaRix.App.Comms.CommsManagerStatus m_entrycommsstatus;

        /// <summary>
        /// Event function, which is called when a job (eg Load Data) is complete, but after the communications object has processed items (eb received data).
        /// </summary>
        /// <param name="ecu">ECU Communications object, which has finished the job.</param>
        /// <param name="type">The type of transaction which was just completed.</param>
        protected abstract void ecu_transactioncomplete(ECUSystem ecu, TransactionType type);
        /// <summary>
        /// Event function, which is called periodically during ECU communications to update what the transaction is doing (e.g. loading).
        /// </summary>
        /// <param name="ecu">The ECU Communications object, which is communicating.</param>
        /// <param name="type">The type of transaction which is communicating.</param>
        /// <param name="stage">The stage of the transaction (e.g. starting, running).</param>
        /// <param name="total">The total amount of progress required for the communications job.</param>
        /// <param name="current">The current amount of progress completed in the communications job.</param>
        protected abstract void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current);
        #endregion

        #region Public members

        /// <summary>
        /// Result of this asynchronous task.
        /// </summary>
        public enum Status : int
        {
            /// <summary>
            /// No result is generated yet because the task is not complete.
            /// </summary>
            None = 0,
            /// <summary>
            /// The task is not active yet, the command to run will be OK.
            /// </summary>
            Ready,
            /// <summary>
            /// The task has successfully completed.
            /// </summary>
            Success,
            /// <summary>
            /// The task task was cancelled by the user, without completion.
            /// </summary>
            Cancelled,
            /// <summary>
            /// The ECU is security locked and requires a code to completed the requested task.
            /// </summary>
            PINCoded,
            /// <summary>
            /// The ECU security code entered was incorrect.
            /// </summary>
            SecurityLocked,
            /// <summary>
            /// The task timed out without completion.
            /// </summary>
            TimeOut,
            /// <summary>
            /// The interface was not responsive.
            /// </summary>
            InterfaceError,
            /// <summary>
            /// The ECU is not responsive.
            /// </summary>
            ECUError,
            /// <summary>
            /// The ECU did not respond.
            /// </summary>
            NoResponse,
            /// <summary>
            /// The ECU gave a response which isn't understood.
            /// </summary>
            InvalidResponse,
            /// <summary>
            /// The ECU did not allow the current access mode to the requested function.
            /// </summary>
            FailedAccess,
            /// <summary>
            /// The asynchronous task sequence was not correct.
            /// </summary>
            BadContext,
            /// <summary>
            /// Communications is busy with another task.
            /// </summary>
            Busy,
            /// <summary>
            /// Communications isn't available.
            /// </summary>
            Disconnected,
            /// <summary>
            /// The ECU hardware does not allow writing.
            /// </summary>
            ReadOnly,
            /// <summary>
            /// A file was not opened.
            /// </summary>
            FileNotOpened,
            /// <summary>
            /// A file was invalid for its intended use.
            /// </summary>
            FileInvalid,
            /// <summary>
            /// Transferred data failed the checksum.
            /// </summary>
            CheckSumError,
            /// <summary>
            /// File is secure, cannot be read or written normally.
            /// </summary>
            FileSecure,
            /// <summary>
            /// Returned if a transaction has been ignored due to other commands.
            /// </summary>
            Ignored,
            /// <summary>
            /// The subject string could not be encoded using the requested substitution pairings.
            /// </summary>
            EncodingFailure,
        }

        /// <summary>
        /// Stores the result of this task when run.
        /// </summary>
        public Status Result { get; protected set; }
        /// <summary>
        /// Sets a flag to begin normal communications when the task completes
        /// </summary>
        public bool RestartCommsOnExit { get; set; }
        /// <summary>
        /// Users may specify an ECU security PIN code in this form, which can be used in the request.
        /// </summary>
        public string ECUSecurityCode { get; set; }
        /// <summary>
        /// Returns the ECU result of the last transaction
        /// </summary>
        public SystemResult ECUResult
        {
            get
            {
                // m_virtualecu itself is assumed non-null, which both constructors enforce.
                if (m_virtualecu.ECU == null) return SystemResult.InvalidTransaction;
                return m_virtualecu.ECU.LastTransactionResult;
            }
        }

        /// <summary>
        /// Can be used to attach a message to errors shown by this and child classes
        /// </summary>
        public string ECMPostFixMessage { get; set; }

        /// <summary>
        /// Creates a virtual ECU using the interface device, not providing a template.
        /// Note that a template is required to run most asynchronous tasks.
        /// </summary>
        /// <param name="dev">Live interface device, which must be connected.</param>
        public ECUCommunicationsTask(Device dev)
            : base()
        {
            // A fresh, empty document backs a private virtual ECU, so this task does not load or
            // change a shared one.
            if (dev == null) throw new Exception("ECUCommunicationsTask() with null device.");
            //Create a local virtual ecu
            var doc = new EC3.Ec3Document();
            m_virtualecu = new VirtualECUDevice(doc);
            if (!m_virtualecu.Connect(dev, GarriNex.Core.Settings.ChecksumlessDataExpiryTime))
                throw new Exception("ECUCommunicationsTask() failed to connect temporary virtual ECU object.");
            RestartCommsOnExit = true;
            Result = Status.None;
        }
        /// <summary>
        /// Creates an asynchronous task to operate using an existing virtual ECU instance.
        /// NOTE: The virtual ECU MUST have a template already resolved.
        /// </summary>
        /// <param name="vecud">Virtual ECU Device, which must be connected and have a template.</param>
        public ECUCommunicationsTask(VirtualECUDevice vecud)
            : base()
        {
            if (vecud == null) throw new Exception("ECUCommunicationsTask() with null virtual ECU.");
            if (!vecud.IsConnected) throw new Exception("ECUCommunicationsTask() with disconnected virtual ECU.");
            if (!vecud.HasTemplate) throw new Exception("ECUCommunicationsTask() supplied virtual ECU must be resolved otherwise call constructor with device interface instead.");
            m_virtualecu = vecud;
            RestartCommsOnExit = true;
        }

        ///Runs, and ensures correct handling of comms
        public override void Run()
        {
            //Add event handlers for communications events
            //ECU Device events
            NewSystemProgressHandler EnD = new NewSystemProgressHandler(ECU_NewTransactionProgress);
            // Handlers are kept in locals so the same instances can be removed after run.
            // Unsubscribing with new instances would leave these attached.
            SystemTransactionCompleteHandler EcD = new SystemTransactionCompleteHandler(ECU_TransactionComplete);
            m_virtualecu.ECU.NewTransactionProgress += EnD;
            m_virtualecu.ECU.TransactionComplete += EcD;

            //Suspend Communications, wait for thread return because order is important.
            m_entrycommsstatus = GarriNex.Core.Comms.Status;

            // Runs synchronously on the UI thread, so comms are suspended before run starts. The
            // comms status is recorded first so ResumeComms knows whether comms were active on
            // entry.
            SuspendComms();

            //Run the inner communications event
            run();

            //Remove event handlers
            m_virtualecu.ECU.NewTransactionProgress -= EnD;
            // If run throws, the handlers stay attached and comms are not resumed, because nothing
            // here uses a finally block.
            m_virtualecu.ECU.TransactionComplete -= EcD;

            //End
            if (RestartCommsOnExit) ResumeComms();
        }

        void ECU_TransactionComplete(ECUSystem ecu, TransactionType type)
        {
            // Marshals the completion onto the UI thread, because the ECU raises these events from
            // its transaction thread.
            GarriNex.Invoke(new SystemTransactionCompleteHandler(ecu_transactioncomplete), new object[] { ecu, type });
        }
        void ECU_NewTransactionProgress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
            GarriNex.Invoke(new NewSystemProgressHandler(ecu_newtransactionprogress), new object[] { ecu, type, stage, total, current });
        }
        #endregion

        #region Protected Access Functions

        /// <summary>
        /// Converts an ECU result to a task result.
        /// </summary>
        /// <param name="ecuresult">ECU result to translate</param>
        /// <returns>Task result to use as a result from the task.</returns>
        protected Status resultfromECUresult(SystemResult ecuresult)
        {
            // Bad and missing responses both count as invalid responses. Any unlisted result
            // becomes BadContext.
            switch (ecuresult)
            {
                case SystemResult.Success:
                    return Status.Success;
                case SystemResult.SystemBusy:
                case SystemResult.DeviceBusy:
                    return Status.Busy;
                case SystemResult.NoPort:
                case SystemResult.NoDevice:
                    return Status.Disconnected;
                case SystemResult.TimeOut:
                    return Status.TimeOut;
                case SystemResult.SecurityLocked:
                    return Status.SecurityLocked;
                case SystemResult.PINCoded:
                    return Status.PINCoded;
                case SystemResult.BadResponse:
                case SystemResult.NoResponse:
                    return Status.InvalidResponse;
                case SystemResult.CheckSumFail:
                    return Status.CheckSumError;
                case SystemResult.Layer1Error:
                    return Status.InterfaceError;
                case SystemResult.NoProgramVoltage:
                    return Status.ECUError;
                case SystemResult.MemoryAccessFail:
                case SystemResult.Layer2Error:
                    return Status.FailedAccess;
                case SystemResult.WriteFail:
                    return Status.ReadOnly;
                case SystemResult.Cancelled:
                    return Status.Cancelled;
                default:
                    return Status.BadContext;
            }
        }
        /// <summary>
        /// Temporarily suspends background communications in the proxy software.
        /// </summary>
        protected void SuspendComms()
        {
            GarriNex.Invoke(new CommonVoidDelegate(GarriNex.Core.SuspendComms), new object[0]);
         }
        /// <summary>
        /// Resume background communications with the ECU.
        /// </summary>
        protected void ResumeComms()
        {
            // Resumes only if comms were Active when Run began, so a task never starts comms that
            // were stopped or faulted before it.
            if (m_entrycommsstatus == EldaRix.App.Comms.CommsManagerStatus.Active)
                GarriNex.Invoke(new CommonVoidDelegate(GarriNex.Core.ResumeComms), new object[0]);
        }
        /// <summary>
        /// Stop background communications with the ECU.
        /// </summary>
        protected void StopComms()
        {
            GarriNex.Invoke(new CommonVoidDelegate(GarriNex.Core.StopComms), new object[0]);
        }
        /// <summary>
        /// Start background communications with the ECU.
        /// </summary>
        protected void StartComms()
        {
            // Calls ResumeComms without checking the entry status, so unlike ResumeComms it always
            // restarts comms.
            GarriNex.Invoke(new CommonVoidDelegate(GarriNex.Core.ResumeComms), new object[0]);
        }
        #endregion

    }
    #endregion

    #region Wait Task

    /// <summary>
    /// Provides a blank wait task, which merely waits for a specified amount of time when requested.
    /// </summary>
    public class WaitTask : AsynchronousTaskManager
    {
        /// <summary>
        /// Contains an amount of time for this task to wait, in milliseconds.
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// Provides a blank wait task, with a time of 0 (instant).
        /// </summary>
        public WaitTask() : base() { }

        /// <summary>
        /// The delay thread is not started here. It is handed to the progress dialog as its worker,
        /// which is expected to start it.
        /// </summary>
        protected override void run()
        {
            //Create a background thread
            Thread wt = new Thread(new ThreadStart(delay));
            // A background thread, so an unfinished wait does not hold the process open.
            wt.IsBackground = true;

            //Open a progress box
            var gpds = new GenericProgressDialogSettings(TextDefaultInitialHeader, TextDefaultInitialMessage, Time, false);
            gpds.WorkerThread = wt;
            ShowProgress(gpds);
        }

        private void delay()
        {
            //Fire events indicating progress of the task
            DateTime start = DateTime.Now;
            // The loop runs while elapsed time is at or below Time. With Time = 0 it reports once
            // and finishes after about 100 ms.
            while ((DateTime.Now - start).TotalMilliseconds <= Time)
            {
                OnNewProgress((DateTime.Now - start).TotalMilliseconds, null);
                Thread.Sleep(100); //Update at 10 Hz
            }

            // Raises only the finish event and does not call CloseProgressBox, so
            // m_progressinitialised is never cleared here.
            OnFinishProgress();
        }
    }

    #endregion

    #region LoadAllDataFromECUTask Async Task

    ///<summary>
    ///Async Task to Download all data from the ECU into the virtual ECU binary file. ECU <b>MUST</b> be the current ECU in comms.
    ///</summary>
    public class LoadAllDataFromECUTask : ECUCommunicationsTask
    {
        /// <summary>
        /// Whether the user may cancel the download from the progress box.
        /// </summary>
        protected bool m_allowcancel;

        ///<summary>
        ///The binary file receiving the data downloaded from the ECU.
        ///</summary>
        public BinaryFile Data { get; protected set; }

        /// <summary>
        /// Alternative constructor for creating an inner LoadAllDataFromECUTask object using an interface device.
        /// </summary>
        /// <param name="dev">Live interface device, which must be connected.</param>
        /// <param name="length">The length of data to be extracted from the ECU. You must find this before running this task.</param>
        /// <param name="allowcancel">Whether or not the user may cancel the download.</param>
        public LoadAllDataFromECUTask(Device dev, uint length, bool allowcancel)
            : base(dev)
        {
            // The caller supplies the length, because this constructor's fresh virtual ECU has no
            // template to size the data from.
            Data = new BinaryFile(length);
            m_allowcancel = allowcancel;
        }
        /// <summary>
        /// Alternative constructor for creating an inner LoadAllDataFromECUTask object using a template-resolved virtual ECU device.
        /// </summary>
        /// <param name="vecud">Virtual ECU Device, which must be connected and have a template.</param>
        /// <param name="allowcancel">Whether or not the user may cancel the download.</param>
        public LoadAllDataFromECUTask(VirtualECUDevice vecud, bool allowcancel)
            : base(vecud)
        {
            // The data file is sized and laid out from the template of the resolved virtual ECU.
            Data = new BinaryFile(vecud.Template.GetTemplateDataFile());
            m_allowcancel = allowcancel;
        }

        protected override void loaddefaulttext()
        {
            base.loaddefaulttext();
            TextDefaultInitialHeader = GarriNex.GetText("Str_CommsTask_LoadData_Header");
            TextDefaultInitialMessage = GarriNex.GetText("Str_CommsTask_LoadData_Initial");
            TextDefaultProgressMessage = GarriNex.GetText("Str_CommsTask_LoadData_Progress");
        }

        protected override void run()
        {
            // Clears any previous load list before SetupLoad fills it for this binary file.
            m_virtualecu.ECU.ClearLoadDataList();
            Data.SetupLoad(m_virtualecu.ECU);
            m_virtualecu.ECU.LoadData(TransactionRunMode.NewThreadButDontStart);
            // A null current transaction means LoadData did not start a transaction, and no dialog
            // is shown.
            if (m_virtualecu.ECU.CurrentTransaction == null)
            {
                Result = Status.BadContext;
                return;
            }

            //Open a progress box and attach a transaction-controlling secondary thread
            var gpds = new GenericProgressDialogSettings(TextDefaultInitialHeader, TextDefaultInitialMessage, Data.Length, m_allowcancel);
            // The transaction thread becomes the dialog's worker. ShowProgress is expected to
            // return only after the dialog closes, so the result is read after it.
            gpds.WorkerThread = m_virtualecu.ECU.CurrentTransaction;
            ShowProgress(gpds);

            //Check result of transaction
            Result = resultfromECUresult(ECUResult);

            // A successful transfer still fails if the data cannot be copied into the binary file.
            if ((Result == Status.Success) && (!Data.GetLoadedData(m_virtualecu.ECU)))
                Result = Status.BadContext;

            // Ends the transaction after the result is read, whether it succeeded, failed or was
            // cancelled.
            m_virtualecu.ECU.CompleteAsynchronousTransaction();
        }
        protected override void usercancel()
        {
            // Stops the transaction before closing the box, so no more progress events reach a
            // closed dialog.
            m_virtualecu.ECU.StopCurrentTransaction(true);
            CloseProgressBox();
        }
        protected override void ecu_transactioncomplete(ECUSystem ecu, TransactionType type)
        {
            CloseProgressBox();
        }
        protected override void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
            // Only LoadData progress is forwarded. The total argument is ignored because the
            // dialog range was set from Data.Length.
            switch (type)
            {
                case TransactionType.LoadData:
                    {
                        OnNewProgress(current, TextDefaultProgressMessage);
                        break;
                    }
                default: //No case for any other function
                    break;
            }
        }
    }
    #endregion
}
