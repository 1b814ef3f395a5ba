/*
 * Runs the ECU's pending load-data list as one asynchronous transaction behind a progress dialog.
 * run checks the list, creates the transaction without starting it, hands its thread to the
 * dialog, and once the dialog returns converts the ECU result, commits the loaded data on success
 * and completes the transaction. The dialog is closed by ecu_transactioncomplete, or by usercancel
 * after it stops the transaction; only LoadData progress reports move the bar.
 */
using EldaRix.IO;
using System.Windows.Forms;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    public class LoadSelectedDataFromECUTask : ECUCommunicationsTask
    {
        /// <summary>
        /// Whether the progress dialog offers cancelling, which leads to usercancel.
        /// </summary>
        protected bool m_allowcancel;

        public LoadSelectedDataFromECUTask(VirtualECUDevice vecud, bool allowcancel)
            : base(vecud)
        {
            m_allowcancel = allowcancel;
        }

        protected override void loaddefaulttext()
        {
            base.loaddefaulttext();
            this.TextDefaultInitialHeader = GarriNex.GetText("Str_CommsTask_LoadData_Header");
            this.TextDefaultInitialMessage = GarriNex.GetText("Str_CommsTask_LoadData_Initial");
            this.TextDefaultProgressMessage = GarriNex.GetText("Str_CommsTask_LoadData_Progress");
        }

        protected override void run()
        {
            // An empty load list ends the task as Ignored, without opening a dialog or creating a
            // transaction.
            if (m_virtualecu.ECU.GetLoadDataListSize() == 0)
            {
                this.Result = Status.Ignored;
                return;
            }

            // Do the operation
            m_virtualecu.ECU.LoadData(TransactionRunMode.NewThreadButDontStart);
            
            // This is usually just a transaction fail
            if (m_virtualecu.ECU.CurrentTransaction == null)
            {
                this.Result = Status.BadContext;
                return;
            }

            // The bar's maximum is the number of entries in the load list, e.g. 12 entries give a
            // range of 0 to 12.
            GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextDefaultInitialHeader,
                this.TextDefaultInitialMessage, (double)m_virtualecu.ECU.GetLoadDataListSize(), m_allowcancel);

            info.WorkerThread = m_virtualecu.ECU.CurrentTransaction;

            this.ShowProgress(info);

            this.Result = base.resultfromECUresult(ECUResult);

            if (this.Result == Status.Success)
            {
                // Loaded data is handed to the virtual ECU only when the transaction succeeded; a
                // failed or cancelled load leaves it untouched.
                m_virtualecu.CompleteLoadData();
            }

            // Reached on every path that created a transaction, whatever its result.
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
                // Only LoadData progress is shown here; other transaction types are ignored.
                case TransactionType.LoadData:
                    this.OnNewProgress(current, this.TextDefaultProgressMessage);
                    break;
            }
        }
    }
}
