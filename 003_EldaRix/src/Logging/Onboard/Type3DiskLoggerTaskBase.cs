/*
 * Base class for span-loading tasks that run on one worker thread. The constructor decides the
 * mode: with an ECU the task runs online, and with a folder it runs offline. Start launches a
 * worker that calls runonline or runoffline once. Cancel sets m_cancel, which subclasses check,
 * and waits for the worker to end. The progress, completion and message events are raised on the
 * worker thread.
 */
using System;
using System.Threading;
using System.IO;

using EldaRix.VirtualECUManagement;
using EldaRix.IO;

namespace EldaRix.Logging.Onboard
{
	/// <summary>
	/// Base class for threaded tasks.
	/// </summary>
	public abstract class Type3DiskLoggerTaskBase
	{
		public delegate void ProgressDelegate( uint currentindex, double totaltodo, double totaldone );
		public delegate void LogDelegate( string message );

		protected Thread m_workerthread;
		protected double m_currentload;
		protected double m_totalload;

		protected string m_inputfolder;

		// events and event handlers
		public event ProgressDelegate Progress; 
		public event Action LoadComplete;
		public event LogDelegate NewMessage;

		public ECUSystem ECU { get; protected set; }

		public bool IsOnline
		{
			get 
			{
				if ( ECU == null )
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// False before Start; after that it reports whether the worker thread is still running.
		/// </summary>
		public bool IsAlive 
		{
			get
			{
				if ( m_workerthread == null )
				{
					return false;
				}

				return m_workerthread.IsAlive;
			}
		}

		protected void notifyprogress( uint currentfile, double totalbytes, double totalloaded )
		{
			if ( this.Progress != null )
			{
				Progress( currentfile, totalbytes, totalloaded );
			}
		}

		protected void notifyloadcomplete()
		{
			if ( this.LoadComplete != null )
			{
				LoadComplete();
			}
		}

		protected void notifynewmessage( string message )
		{
			if ( this.NewMessage != null )
			{
				NewMessage( message );
			}
		}

		public Type3DiskLoggerTaskBase( VirtualECUDevice vecu )
		{
			if (vecu == null)
			{
				throw new ArgumentException("Must supply virtual ECU interface to constructor.");
			}

			ECU = vecu.ECU;
		}

		public Type3DiskLoggerTaskBase( ECUSystem ecu )
		{
			if (ecu == null)
			{
				throw new ArgumentException("Must supply ECU interface to constructor.");
			}

			ECU = ecu;
		}

		public Type3DiskLoggerTaskBase( string inputfolder )
		{
			if (Directory.Exists(inputfolder) == false)
			{
				throw new ArgumentException("Must supply valid input folder for offline use.");
			}

			m_inputfolder = inputfolder;
		}

		/// <summary>
		/// Works only once per instance: m_workerthread is never cleared, so a later call returns
		/// false even after the first run ends.
		/// </summary>
		public bool Start()
		{
			if ( m_workerthread != null )
			{
				return false;
			}

			m_workerthread = new Thread ( run );

			m_cancel = false;

			m_workerthread.Start();

			return true;
		}

		private void run()
		{
			try
			{
				if ( IsOnline == true )
				{
					runonline();
				}
				else
				{
					runoffline();
				}
			}
			catch ( ThreadAbortException )
			{
			}
		}

		protected abstract void runonline();
		protected abstract void runoffline();

		/// <summary>
		/// Set by Cancel and cleared by Start; subclasses check it between steps of their work.
		/// </summary>
		protected bool m_cancel;

		public void Cancel()
		{
			if (m_workerthread == null)
			{
				return;
			}

			m_cancel = true;
			// Waits at most 10000 ms and returns whether or not the worker has ended.
			m_workerthread.Join( 10000 );
		}
	}
}
