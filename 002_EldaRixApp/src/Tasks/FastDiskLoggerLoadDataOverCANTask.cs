using System.Linq;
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

        protected override void run()
        {
            // Without SetupLoad, run returns at once and leaves Result untouched.
            if (m_set == false)
            {
                return;
            }
        }

        protected override void ecu_transactioncomplete(ECUSystem ecu, TransactionType type)
        {
            this.CloseProgressBox();
        }

        protected override void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
        {
            switch (type)
            {
                case TransactionType.LoadCANManual:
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
