/*
 * Sends the whole content of one binary file to the ECU. A SetData overload loads the file and
 * sets Result to Ready, or to None on failure; run then refills the ECU's send list from that
 * file, creates a SendData transaction whose thread is handed to a progress dialog, and converts
 * the ECU result once the dialog returns. The dialog closes on transaction completion or on
 * cancel, and only SendData progress moves its bar.
 */
using EldaRix.IO;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Task for sending a binary file's content to the attached ECU
    /// </summary>
    public class SendAllDataToECUTask : ECUCommunicationsTask
    {
        /// <summary>
        /// The file to send; null until a SetData call assigns it, and run refuses to start without
        /// it.
        /// </summary>
        protected EldaRix.Data.BinaryFile m_data;

        public SendAllDataToECUTask(Device dev) : base(dev)
        {
        }

        public SendAllDataToECUTask(VirtualECUDevice vecud)
            : base(vecud)
        {
        }

        protected override void loaddefaulttext()
        {
            base.loaddefaulttext();
            this.TextDefaultInitialHeader = GarriNex.GetText("Str_CommsTask_SendData_Header");
            this.TextDefaultInitialMessage = GarriNex.GetText("Str_CommsTask_SendData_Initial");
            this.TextDefaultProgressMessage = GarriNex.GetText("Str_CommsTask_SendData_Progress");
        }

        public bool SetData(EldaRix.Data.BinaryFile data)
        {
            m_data = data;
            // A null file is still accepted with a true return, but leaves Result as None rather
            // than Ready.
            this.Result = m_data == null ? Status.None : Status.Ready;
            return true;
        }

        public bool SetData(string pathname)
        {
            try
            {
                // Any exception while reading the path is caught and turned into a false return
                // with Result None; m_data is not assigned then, so an earlier file stays in
                // place.
                m_data = new EldaRix.Data.BinaryFile(pathname);
                this.Result = Status.Ready;
                return true;
            }
            catch
            {
                this.Result = Status.None;
                return false;
            }
        }

        public bool SetData(System.IO.Stream stream)
        {
            try
            {
                // Same as the path overload, with the stream as source.
                m_data = new EldaRix.Data.BinaryFile(stream);
                this.Result = Status.Ready;
                return true;
            }
            catch
            {
                this.Result = Status.None;
                return false;
            }
        }

        protected override void run()
        {
            if (m_data == null)
            {
                // Without a file there is nothing to queue, so no transaction is created.
                this.Result = Status.BadContext;
                return;
            }

            // Clear the ECU's send list and set it with this binary file's. Make sure
            // we have binary file offset set correctly.

            m_virtualecu.ECU.ClearSendDataList();

            // The list was emptied just above, so it holds only what SetupSend adds from this
            // file.
            m_data.SetupSend(m_virtualecu.ECU);

            // Do the send operation. Containing task has taken care of suspending comms while we operate.
            m_virtualecu.ECU.SendData(TransactionRunMode.NewThreadButDontStart);

            // This is usually just a transaction fail
            if (m_virtualecu.ECU.CurrentTransaction == null)
            {
                this.Result = Status.BadContext;
                return;
            }

            // The bar's maximum is the file length, e.g. a 4096-byte file gives a range of 0 to
            // 4096; no cancel button is offered.
            GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextDefaultInitialHeader, 
                this.TextDefaultInitialMessage, (double)m_data.Length, false);

            info.WorkerThread = m_virtualecu.ECU.CurrentTransaction;

            this.ShowProgress(info);

            this.Result = base.resultfromECUresult(ECUResult);

            // Runs after the result is read, on every path that created a transaction.
            m_virtualecu.ECU.CompleteAsynchronousTransaction();
        }

        protected override void usercancel()
        {
            m_virtualecu.ECU.StopCurrentTransaction(true);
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
                case TransactionType.SendData:
                    this.OnNewProgress(current, this.TextDefaultProgressMessage);
                    break;
            }
        }
    }
}
