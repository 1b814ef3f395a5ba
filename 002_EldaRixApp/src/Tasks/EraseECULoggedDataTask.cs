/*
 * Erases the ECU's logged data and shows progress until the logger reports nothing used. run stops
 * logging, reads the logger capacity and asks the ECU to clear. Only if that clear request
 * succeeds does it start a background thread inside a progress dialog. That thread polls the
 * logging status, turns the used count into progress against the capacity, and stops when nothing
 * is used or MaximumTimeout has passed, then restarts logging if asked.
 */
using System;
using System.Threading;

using EldaRix;
using EldaRix.IO;
using EldaRix.VirtualECUManagement;
using EldaRix.App.Projects;

namespace EldaRix.App.Tasks
{
	// =================================================================
	public class EraseECULoggedDataTask : ECUCommunicationsTask
	{
		// Maximum length of the task to avoid running forever - and to make sure the dialog box closes.
		public TimeSpan MaximumTimeout;
		public bool RestartLogging;

		/// <summary>
		/// Progress range for the erase; stays 0 when the logger properties can't be read.
		/// </summary>
		protected uint m_capacity;

		public EraseECULoggedDataTask(VirtualECUDevice vecud, bool restart)
			: base(vecud)
		{
			MaximumTimeout = TimeSpan.FromMinutes(5);
			RestartLogging = restart;
		}

		protected override void loaddefaulttext()
		{
			base.loaddefaulttext();
			TextDefaultInitialHeader = GarriNex.GetText("Str_CommsTask_EraseECULoggedData_Header");
			TextDefaultInitialMessage = GarriNex.GetText("Str_CommsTask_EraseECULoggedData_Initial");
			TextDefaultProgressMessage = GarriNex.GetText("Str_CommsTask_EraseECULoggedData_Progress");
		}

		protected override void run()
		{
			SystemResult r = m_virtualecu.ECU.StopLogging();

			m_capacity = 0;
			byte mode; uint cap; byte max; byte fitted; byte recording; byte pointer; ushort stime;
			r = m_virtualecu.ECU.GetDataLoggerProperties(out mode, out cap, out max, out fitted, out recording, out pointer, out stime);
			if (r == SystemResult.Success)
			{
				// Scaled by 1024, so a reported 64 gives a range of 65536.
				m_capacity = cap * 1024;
			}

			r = m_virtualecu.ECU.ClearLogging();
			if (r != SystemResult.Success)
			{
				// When the clear fails no dialog is shown and no worker runs, so logging stays
				// stopped whatever RestartLogging says.
				Result = resultfromECUresult(r);
				return;
			}

			// Since this is going to take a while make sure it's running as a background task
			Thread workerthread = new Thread(dotask);
			workerthread.IsBackground = true;
			GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
				TextDefaultInitialHeader, TextDefaultInitialMessage);
			settings.WorkerThread = workerthread;
			ShowProgress(settings);
		}

		protected void dotask()
		{
			byte mode = 0x00;
			uint used = 0, address = 0;

			bool initialised = false;

			DateTime starttime = DateTime.Now;
			DateTime now = starttime;

			// Wait until the data has been erased, or the timeout is reached
			while (now - starttime <= MaximumTimeout)
			{
				SystemResult r = m_virtualecu.ECU.GetLoggingSystemStatus(out mode, out used, out address);
				if (r == SystemResult.Success)
				{
					// The first successful poll sets the progress range to the capacity. Later
					// polls show how much has gone, e.g. a capacity of 65536 with 16384 still used
					// shows 49152.
					if (!initialised)
					{
						GenericProgressDialogSettings settings = new GenericProgressDialogSettings(
							TextDefaultInitialHeader, TextDefaultProgressMessage, m_capacity, false);
						OnResetProgress(settings);
						initialised = true;
					}
					else
					{
						OnNewProgress(m_capacity - used, TextDefaultProgressMessage);
					}

					// Zero used means the erase is done, so progress is filled before leaving the
					// loop.
					if (used == 0)
					{
						OnNewProgress(m_capacity, TextDefaultProgressMessage);
						break;
					}
				}
				// Sleep long enough for data to be erased
				Thread.Sleep(10);
				now = DateTime.Now;
			}

			// Reached after completion or timeout alike.
			if (RestartLogging)
			{
				m_virtualecu.ECU.StartLogging();
			}

			CloseProgressBox();
		}

		protected override void ecu_transactioncomplete(ECUSystem ecu, TransactionType type)
		{
			CloseProgressBox();
		}

		protected override void ecu_newtransactionprogress(ECUSystem ecu, TransactionType type, TransactionStage stage, double total, double current)
		{

		}
	}
}
