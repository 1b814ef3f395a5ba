using System;
using System.Threading;
using EldaRix.Win32;

namespace EldaRix.IO.Serial
{


	/// <summary>
	/// Win32 implementation of a serial port class available on Windows NT based Windows systems.
	/// </summary>
	public class Win32SerialPort : IPort, IDisposable
	{


		#region Open, Close



		/// <summary>
		/// ToInt32 throws OverflowException on a 64-bit process if the handle does not fit in 32
		/// bits, and IsOpen relies on this property.
		/// </summary>
		public int PortHandle32 { get { return m_porthandle.ToInt32(); }  }
		public long PortHandle64 { get { return m_porthandle.ToInt64(); } }
		protected IntPtr m_porthandle;
		protected Thread m_openthread;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="port">Port name</param>
		/// <param name="baud">Baud rate</param>
		/// <param name="parity">Parity</param>
		/// <param name="databits">Data bits</param>
		public Win32SerialPort(string port, int baud, Parity parity, int databits)
		{
			m_porthandle = new IntPtr(-1);
			PortName = port;
			BaudRate = baud;

			ReadTimeout = 500;
			WriteTimeout = 500;
		}


		/// <summary>
		/// Indicates whether a serial port is open
		/// </summary>
		public bool IsOpen
		{
			get
			{
				// An invalid handle is stored as -1, the value CreateFileA returns on failure and
				// the value set by the constructor and Close.
				if (PortHandle32 != -1)
					return true;
				return false;
			}
		}


		/// <summary>
		/// Attempt to open the serial port.
		/// </summary>
		public void Open()
		{
			if (IsOpen)
				throw new Exception("Cannot open a port that is already open.");

			// Read and write access, open existing
			m_porthandle = Win32API.CreateFileA(m_portname, 0xC0000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
			if (PortHandle32 == -1)
				throw new Exception(string.Format("Could not open serial port {0}", m_portname));

			CommTimeOuts ctos = new CommTimeOuts();
			// ReadIntervalTimeout of uint.MaxValue with both read totals at zero makes ReadFile
			// return at once with whatever is already buffered, even nothing, so Read polls byte
			// by byte and enforces ReadTimeout itself.
			ctos.ReadIntervalTimeout = uint.MaxValue;
			ctos.ReadTotalTimeoutConstant = 0;
			ctos.ReadTotalTimeoutMultiplier = 0;
			ctos.WriteTotalTimeoutMultiplier = 0;
			ctos.WriteTotalTimeoutConstant = 0;
			if (!Win32API.SetCommTimeouts(m_porthandle, ref ctos))
			{
				// Closing before throwing releases the handle so the object is back in the
				// not-open state and Open can be retried.
				Close();
				throw new Exception("Could not set com port timeouts.");
			}

			// Only the baud rate is passed on; the parity and data bits given to the constructor
			// are not used here.
			DCB dcb = DCB.GetDCB(BaudRate);
			if (!Win32API.SetCommState(m_porthandle, ref dcb))
			{
				Close();
				throw new Exception("Could not set com port parameters.");
			}
		}

		/// <summary>
		/// Try to open the port
		/// </summary>
		/// <returns>True if open succeeds, false if open fails.</returns>
		public bool TryOpen()
		{
			try
			{
				Open();
				return true;
			}
			catch (Exception ex)
			{
				// The exception is discarded; TryOpen reports failure only through its return
				// value.
				ex.ToString();
				return false;
			}
		}


		/// <summary>
		/// Run the open command of the serial port in a thread.
		/// </summary>
		protected void openinthread()
		{
			try
			{
				Open();
			}
			catch (ThreadAbortException)
			{
				// Who cares.
			}
			catch (Exception)
			{
				// Who cares.
			}
		}


		/// <summary>
		/// Open the serial port with a timeout
		/// </summary>
		/// <param name="timeout">Milliseconds before timeout.</param>
		public void OpenWithTimeout(int timeout)
		{
			m_openthread = new Thread(openinthread);
			m_openthread.Start();
			// The opening thread is aborted if it does not finish in time; Open may still be
			// inside CreateFileA, so a handle could be stored after this throws.
			if (!m_openthread.Join(timeout))
			{
				// Thread Join timed out
				m_openthread.Abort();
				throw new TimeoutException();
			}
			// openinthread swallows every exception, so a failed open is detected only by the
			// handle still being invalid.
			if (!IsOpen)
			{
				throw new Exception();
			}
		}


		/// <summary>
		/// Close a serial port
		/// </summary>
		public void Close()
		{
			if (IsOpen)
			{
				Win32API.CloseHandle(m_porthandle);
				m_porthandle = new IntPtr(-1);
			}
		}


		/// <summary>
		/// Shut down the serial port
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		#endregion




		#region Get / Set properties


		protected int m_baudrate;
		/// <summary>
		/// Baud rate of the port
		/// </summary>
		public int BaudRate
		{
			get { return m_baudrate; }
			set
			{
				if (IsOpen)
				{
					DCB dcb = new DCB();

					if (!Win32API.GetCommState(m_porthandle, ref dcb))
						throw new Exception("Could not get com port state for set new baud rate.");

					// Changing the speed while open reads the current state first so the other
					// port settings stay as they are.
					dcb.BaudRate = (uint) value;
					if (!Win32API.SetCommState(m_porthandle, ref dcb))
						throw new Exception("Could not set com port state for set new baud rate.");
				}
				// The stored value is updated only after the port accepted it, or always when the
				// port is closed, so Open applies it later.
				m_baudrate = value;
			}
		}



		protected string m_portname;
		/// <summary>
		/// Name of the port, e.g. "COM1" or COM15"
		/// </summary>
		public string PortName
		{
			get { return m_portname; }
			set
			{
				if (IsOpen)
					throw new Exception("Cannot change the port name of the serial port while it is open.");
				m_portname = value;
			}
		}



		/// <summary>
		/// Discard all characters in the serial port's IN buffer
		/// </summary>
		public void DiscardInBuffer()
		{
			// Abort pending reads and clear the input buffer
			if (IsOpen)
				Win32API.PurgeComm(m_porthandle, 0x0002u | 0x0008u);
		}



		/// <summary>
		/// Discard all characters in the serial port's OUT buffer
		/// </summary>
		public void DiscardOutBuffer()
		{
			// Abort pending writes and clear the output buffer
			if (IsOpen)
				Win32API.PurgeComm(m_porthandle, 0x0001u | 0x0004u);
		}



		protected int m_readtimeout;
		/// <summary>
		/// ReadTimeout
		/// </summary>
		public int ReadTimeout
		{
			get { return m_readtimeout; }
			set { m_readtimeout = value; }
		}



		/// <summary>
		/// WriteTimeout
		/// </summary>
		public int WriteTimeout { get; set; }


		#endregion


		#region Read, Write


		/// <summary>
		/// Write an array of bytes to the output buffer of the serial port.
		/// </summary>
		/// <param name="buffer">Array of bytes that contains binary data write to the serial port.</param>
		/// <param name="offset">Offset in the array of bytes where the data is to be written.</param>
		/// <param name="count">Number of bytes to write.</param>
		public void Write(byte[] buffer, int offset, int count)
		{
			if (!IsOpen)
				throw new InvalidOperationException("Port not open.");
			if (buffer == null || offset < 0 || count < 1)
				throw new ArgumentException("Buffer not supplied to serial port write or invalid offset/count.");
			if (offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("Buffer not large enough for serial port write.");

			// With offset zero the caller's array is passed directly and WriteFile sends only the
			// first count bytes; a copy is made only when the data does not start at index zero.
			byte[] buff2 = buffer;
			if (offset > 0)
			{
				buff2 = new byte[count];
				Array.Copy(buffer, offset, buff2, 0, count);
			}

			uint written;
			// WriteFile returns nonzero on success; the number of bytes written is not checked, so
			// a short write is not reported.
			bool success = (Win32API.WriteFile(m_porthandle, buff2, (uint)count, out written, IntPtr.Zero) > 0);

			if (!success)
				throw new TimeoutException("Failed to write bytes to serial port.");
		}



		/// <summary>
		/// Read a number of bytes from the offset of the buffer from the serial port.
		/// Command will hang until either the count has been read or the read timeout is reached.
		/// </summary>
		/// <param name="buffer">Array of bytes to write the data to.</param>
		/// <param name="offset">Offset of the buffer to write the data to.</param>
		/// <param name="count">Number of bytes to read.</param>
		/// <returns>Number of bytes that were read from the serial port.</returns>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (!IsOpen)
				throw new InvalidOperationException("Port not open.");
			if (buffer == null || offset < 0 || count < 1)
				throw new ArgumentException("Buffer not supplied to serial port read or invalid offset/count.");
			if (offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("Buffer not large enough for serial port read.");

			// DateTime.Now follows wall-clock changes, so a clock adjustment during a read can
			// shorten or lengthen the wait.
			DateTime start = DateTime.Now;
			uint recieved = 0;


			byte[] buff2 = new byte[1];
			uint received1;
			bool success;
			do
			{
				// Each call asks for one byte and may return zero bytes with success, because the
				// port timeouts make ReadFile non-blocking; only a byte actually received is
				// stored.
				success = (Win32API.ReadFile(m_porthandle, buff2, 1, out received1, IntPtr.Zero) > 0);
				if (success && received1 == 1)
				{
					buffer[offset + recieved] = buff2[0];
					recieved++;
				}

				if (recieved >= count)
					break;
			} while ((DateTime.Now - start).TotalMilliseconds <= ReadTimeout || ReadTimeout == int.MaxValue);

			return (int)recieved;
		}

		/// <summary>
		/// Read the next byte from the serial port
		/// </summary>
		/// <returns>Next byte if available, -1 if none.</returns>
		public int ReadByte()
		{
			byte[] buff = new byte[1];
			if (Read(buff, 0, 1) != 1)
				return -1;
			else
				return buff[0];
		}

		/// <summary>
		/// Write a text string (no delimiters)
		/// </summary>
		/// <param name="text">Text</param>
		public void Write(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;

			byte[] buff = new byte[text.Length];
			// Each character is cast to a byte, keeping only the low 8 bits; characters above 255
			// are truncated rather than encoded.
			for (int ii = 0; ii < text.Length; ++ii)
				buff[ii] = (byte)text[ii];
			Write(buff, 0, text.Length);
		}



		/// <summary>
		/// Get the bytes available to read on the input buffer of the serial port.
		/// </summary>
		public int BytesToRead
		{
			get
			{
				if (!IsOpen)
					return 0;

				uint errors;
				COMSTAT stat = new COMSTAT();
				stat.Flags = stat.InQueue = stat.OutQueue = 0;
				// ClearCommError also clears the port's error state; if the call fails the input
				// count is reported as zero.
				if (!Win32API.ClearCommError(m_porthandle, out errors, out stat))
					return 0;

				return (int)stat.InQueue;
			}
		}


		#endregion
	}
}
