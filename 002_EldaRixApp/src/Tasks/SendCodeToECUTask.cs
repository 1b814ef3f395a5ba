/*
 * Erases the ECU's code area and then writes a code image, each as a separate asynchronous
 * transaction behind its own progress dialog. AddCode overloads gather Intel hex content into a
 * buffer and set Result to Ready, or to None on failure; run hands the buffer to the ECU, suspends
 * comms, runs the erase and, only if it succeeded, the send. Comms are resumed on exit only when
 * RestartCommsOnExit is set, early returns included. The progress handler turns the erase dialog
 * from indeterminate to a fixed range once the ECU reports a total.
 */
using System;
using System.Linq;
using EldaRix.IO;
using EldaRix.TextFile.IntelHex;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Tasks
{
    /// <summary>
    /// Task class for sending code block to the attached ECU. Can do erase and data send at the same time.
    /// </summary>
    public class SendCodeToECUTask : ECUCommunicationsTask
    {
        /// <summary>
        /// Holds the code gathered by the AddCode calls until run passes it to the ECU.
        /// </summary>
        protected IntelHexDocument m_codebuffer;

        /// <summary>
        /// Dialog texts for the two phases; loaddefaulttext fills them and run appends
        /// ECMPostFixMessage to both headers.
        /// </summary>
        public string TextEraseCodeInitialHeader { get; set; } 
        public string TextEraseCodeInitialMessage { get; set; } 
        public string TextEraseCodeProgressMessage { get; set; } 
        public string TextSendCodeInitialHeader { get; set; } 
        public string TextSendCodeInitialMessage { get; set; } 
        public string TextSendCodeProgressMessage { get; set; } 

        public SendCodeToECUTask(Device dev)
            : base(dev)
        {
            m_codebuffer = new IntelHexDocument();
        }

        public SendCodeToECUTask(VirtualECUDevice vecud)
            : base(vecud)
        {
            m_codebuffer = new IntelHexDocument();
        }

        protected override void loaddefaulttext()
        {
            base.loaddefaulttext();
            this.TextEraseCodeInitialHeader  = GarriNex.GetText("Str_CommsTask_EraseCode_Header");
            this.TextEraseCodeInitialMessage  = GarriNex.GetText("Str_CommsTask_EraseCode_Initial");
            this.TextEraseCodeProgressMessage  = GarriNex.GetText("Str_CommsTask_EraseCode_Progress");
            this.TextSendCodeInitialHeader  = GarriNex.GetText("Str_CommsTask_SendCode_Header");
            this.TextSendCodeInitialMessage  = GarriNex.GetText("Str_CommsTask_SendCode_Initial");
            this.TextSendCodeProgressMessage  = GarriNex.GetText("Str_CommsTask_SendCode_Progress");
        }

        public bool AddCode(string pathname)
        {
            // No mask range is passed here; any Import outcome other than Complete fails the call
            // with Result None.
            if (m_codebuffer.Import(pathname, null, true, 0) != IntelHexReadResult.Complete)
            {
                this.Result = Status.None;
                return false;
            }

            this.Result = Status.Ready;
            return true;
        }

        public bool AddCode(System.IO.Stream instream)
        {
            if (m_codebuffer.Import(instream, null, true, 0) != IntelHexReadResult.Complete)
            {
                this.Result = Status.None;
                return false;
            }

            this.Result = Status.Ready;
            return true;
        }

        public bool AddCode(string pathname, AbsoluteAddressRange maskrange)
        {
            if (m_codebuffer.Import(pathname, maskrange, true, 0) != IntelHexReadResult.Complete)
            {
                this.Result = Status.None;
                return false;
            }

            this.Result = Status.Ready;
            return true;
        }

        public bool AddCode(System.IO.Stream instream, AbsoluteAddressRange maskrange)
        {
            if (m_codebuffer.Import(instream, maskrange, true, 0) != IntelHexReadResult.Complete)
            {
                this.Result = Status.None;
                return false;
            }

            this.Result = Status.Ready;
            return true;
        }

        /// <summary>
        /// Merges an already built document, as SendBoxFileToECUTask does for data encoded into
        /// code.
        /// </summary>
        public bool AddCode(IntelHexDocument code)
        {
            if (!m_codebuffer.AddIntelHexDocument(code))
            {
                this.Result = Status.None;
                return false;
            }

            this.Result = Status.Ready;
            return true;
        }

        protected override void run()
        {
            if (m_codebuffer.GetSummedLength() == 0)
            {
                // An empty buffer or one the ECU rejects is thrown as an exception rather than
                // reported through Result.
                throw new System.Exception("SendCodeToECUTask() - attempt to run with empty code buffer.");
            }

            if (!m_virtualecu.ECU.AddCodeToBuffer(m_codebuffer, true))
            {
                throw new System.Exception("SendCodeToECUTask() - ECU object rejected code buffer.");
            }

            if (this.ECMPostFixMessage != null)
            {
                this.TextEraseCodeInitialHeader = string.Format("{0}{1}", this.TextEraseCodeInitialHeader, this.ECMPostFixMessage);
                this.TextSendCodeInitialHeader = string.Format("{0}{1}", this.TextSendCodeInitialHeader, this.ECMPostFixMessage);
            }

            //
            // Might have attached a running logger. Kill this for the movement.
            //
            GarriNex.Core.Comms.Suspend();

            // Erase first - Must be run in asynchronous transaction mode

            m_virtualecu.ECU.EraseCode(TransactionRunMode.NewThreadButDontStart);
            
            // This is usually just a transaction fail
            if (m_virtualecu.ECU.CurrentTransaction == null)
            {
                // Comms were suspended just above, so this early return resumes them under the
                // same rule as the normal exit.
                this.Result = Status.BadContext;
                if (this.RestartCommsOnExit == true)
                {
                    GarriNex.Core.Comms.Resume();
                }
                return;
            }

            // Erase can have a response that differs from a fixed wait, which is all the progress bullshit is really supposed to support. So
            // we make one for erase and one for sending the code, but also support the sort of synchronous operation too. 
            GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextEraseCodeInitialHeader, this.TextEraseCodeInitialMessage, false);
            // The erase dialog is built without a total, so it starts indeterminate until the
            // progress handler sees one.
            info.WorkerThread = m_virtualecu.ECU.CurrentTransaction;

            this.ShowProgress(info);

            // The erase result alone decides whether the send is attempted.
            this.Result = base.resultfromECUresult(ECUResult);
            
            // The erase transaction is completed before SendCode creates the next one.
            m_virtualecu.ECU.CompleteAsynchronousTransaction();

            // Do the code send second - only if we did not fail during erase

            if (this.Result == Status.Success)
            {
                m_virtualecu.ECU.SendCode(TransactionRunMode.NewThreadButDontStart);

                // This is usually just a transaction fail
                if (m_virtualecu.ECU.CurrentTransaction == null)
                {
                    this.Result = Status.BadContext;
                    if (this.RestartCommsOnExit == true)
                    {
                        GarriNex.Core.Comms.Resume();
                    }
                    return;
                }

                // The send bar's maximum is the code buffer's summed length, e.g. segments of
                // 0x4000 and 0x2000 bytes give 24576; no cancel button is offered.
                info = new GenericProgressDialogSettings(this.TextSendCodeInitialHeader, this.TextSendCodeInitialMessage,
                            (double)m_codebuffer.GetSummedLength(), false);

                info.WorkerThread = m_virtualecu.ECU.CurrentTransaction;

                this.ShowProgress(info);

                this.Result = base.resultfromECUresult(ECUResult);
            }

            // Reached after a successful or a failed erase alike, before comms are optionally
            // resumed.
            m_virtualecu.ECU.CompleteAsynchronousTransaction();
            
            if (this.RestartCommsOnExit == true)
            {
                GarriNex.Core.Comms.Resume();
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
                case TransactionType.EraseCode:

                    // If we were setup for indeterminate progress, but now we have a total, switch.

                    if (m_progressindeterminate == true && total > 0)
                    {
                        // E.g. a first erase report with total 100 rebuilds the dialog with a
                        // range of 0 to 100; that report's current value is not shown, as the case
                        // ends right after the reset.
                        GenericProgressDialogSettings info = new GenericProgressDialogSettings(this.TextEraseCodeInitialHeader, this.TextEraseCodeInitialMessage,
                                                    total, false);
                        this.OnResetProgress(info);
                        break;
                    }

                    // Otherwise the report just moves the bar with the erase message.
                    this.OnNewProgress(current, this.TextEraseCodeProgressMessage);
                    break;
                case TransactionType.SendCode:

                    // Send progress uses its own message, measured against the summed code length
                    // set in run.
                    this.OnNewProgress(current, this.TextSendCodeProgressMessage);
                    break;
            }
        }
 
    }
}
