using System.Linq;
using System.Threading;
using EldaRix.IO;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Task for downloading disk logger data excluding the info block over a internal Kvaser CAN interface, and
    /// selecting which region to load in advance.
    /// </summary>
    public class FastDiskLoggerLoadDataOverCANTask : ECUCommunicationsTask
    {
        /// <summary>
        /// CAN ID of a fast data load token.
        /// </summary>
        public uint CANCaptureId { get; set; }

        /// <summary>
        /// Pathname to folder we're supposed to output into
        /// </summary>
        public string OutputFolder { get; protected set; }

        /// <summary>
        /// First file intended to load from
        /// </summary>
        public uint StartFile { get; protected set; }

        /// <summary>
        /// Number of files intended to load
        /// </summary>
        public uint NumberFiles { get; protected set; }

        /// <summary>
        /// Construct a task object for a fast disk logger data load (over CAN).
        /// </summary>
        public FastDiskLoggerLoadDataOverCANTask(VirtualECUDevice vecud) : base(vecud)
        {
            // The output folder defaults to a randomly named folder under the temp path; it is
            // only a path and is not created here.
            this.CANCaptureId = 0x712U;
            this.OutputFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            m_set = false;
        }

        /// <summary>
        /// Setup the range of files for the fast load process
        /// </summary>
        public void SetupLoad(uint startfile, uint nfiles)
        {
            this.StartFile = startfile;
            this.NumberFiles = nfiles;
            m_set = true;
            // The running offset is reset on each new setup, so progress starts again from zero.
            m_currentload = 0;
        }

        public void SetupLoad(uint startfile, uint nfiles, string folder)
        {
            this.SetupLoad(startfile, nfiles);
            this.OutputFolder = folder;
            m_set = true;
        }

        protected override void loaddefaulttext()
        {
            base.loaddefaulttext();
            this.TextDefaultInitialHeader = GarriNex.GetText("Str_CommsTask_FastDiskLoggerCANLoad_Header");
            this.TextDefaultInitialMessage = GarriNex.GetText("Str_CommsTask_FastDiskLoggerCANLoad_Initial");
            this.TextDefaultProgressMessage = GarriNex.GetText("Str_CommsTask_FastDiskLoggerCANLoad_Progress");
        }

        protected override void run()
        {
            // Without SetupLoad, run returns at once and leaves Result untouched.
            if (m_set == false)
            {
                return;
            }

            System.IO.Directory.CreateDirectory(this.OutputFolder);

            // The files are loaded one after another on a background thread, while the progress
            // box shows the bytes of all of them (each logger file is 64 KiB).
            Thread workerthread = new Thread(dotask);
            workerthread.IsBackground = true;
            GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextDefaultInitialHeader,
                this.TextDefaultInitialMessage, (double)this.NumberFiles * 65536, false);
            info.WorkerThread = workerthread;
            this.ShowProgress(info);
        }

        /// <summary>
        /// Loads each file of the range into OutputFolder as XXXXXXXX.raw (file number in hex).
        /// The first failed file ends the load with its result.
        /// </summary>
        protected void dotask()
        {
            SystemResult r = SystemResult.Success;
            for (uint nfile = 0; nfile < this.NumberFiles && r == SystemResult.Success; nfile++)
            {
                uint filenumber = this.StartFile + nfile;
                string path = System.IO.Path.Combine(this.OutputFolder, string.Format("{0:X08}.raw", filenumber));
                m_virtualecu.ECU.CurrentHighSpeedTransfer = new ECUSystem.DiskLoggerFileReadProperties(this.CANCaptureId, filenumber, path, false);
                r = m_virtualecu.ECU.LoadDiskLoggerFile(TransactionRunMode.ThisThread);
                m_currentload += 65536;
            }

            this.Result = base.resultfromECUresult(r);
            this.CloseProgressBox();
        }

        protected override void ecu_transactioncomplete(ECUSystem ecu, TransactionType type)
        {
            this.CloseProgressBox();
        }

        protected override void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
            switch (type)
            {
                case TransactionType.LoadDataHighSpeed:
                    // Progress is shown as one running total: the offset of earlier loads plus the
                    // current transfer's count.
                    this.OnNewProgress(m_currentload + current, this.TextDefaultProgressMessage);
                    break;
            }
        }

        protected bool m_set;
        protected double m_currentload;
    }
}
