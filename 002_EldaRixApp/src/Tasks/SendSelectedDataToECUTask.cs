/*
 * Sends the blocks already queued in the ECU's send list as one asynchronous transaction behind a
 * cancellable progress dialog. run skips an empty list, hands the unstarted transaction thread to
 * the dialog and converts the ECU result afterwards; the dialog is closed on transaction
 * completion or by usercancel, which first stops the transaction.
 */
using EldaRix.IO;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Task for sending a selected data blocks to the attached ECU
    /// </summary>
    public class SendSelectedDataToECUTask : ECUCommunicationsTask
    {
        public SendSelectedDataToECUTask(VirtualECUDevice vecud)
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

        protected override void run()
        {
            // Nothing queued means Ignored, with no dialog or transaction.
            if (m_virtualecu.ECU.GetSendDataListSize() == 0)
            {
                this.Result = Status.Ignored;
                return;
            }

            // Do the operation
            m_virtualecu.ECU.SendData(TransactionRunMode.NewThreadButDontStart);

            // This is usually just a transaction fail
            if (m_virtualecu.ECU.CurrentTransaction == null)
            {
                // A transaction that was not created leaves nothing to show or complete.
                this.Result = Status.BadContext;
                return;
            }

            // The bar's maximum is the number of entries in the send list, e.g. 3 queued blocks
            // give a range of 0 to 3, and the dialog offers cancelling.
            GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextDefaultInitialHeader, this.TextDefaultInitialMessage,
                (double)m_virtualecu.ECU.GetSendDataListSize(), true);

            info.WorkerThread = m_virtualecu.ECU.CurrentTransaction;

            this.ShowProgress(info);

            this.Result = base.resultfromECUresult(ECUResult);

            // Runs after the result is read, whether the send succeeded, failed or was cancelled.
            m_virtualecu.ECU.CompleteAsynchronousTransaction();
        }

        protected override void usercancel()
        {
            // Stops the running transaction before closing the box; run then reads the result and
            // completes the transaction.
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
                // Only LoadData-type progress updates reach the dialog here, so progress from the
                // send transaction itself is not shown.
                case TransactionType.LoadData:
                    this.OnNewProgress(current, this.TextDefaultProgressMessage);
                    break;
            }
        }
    }
}
