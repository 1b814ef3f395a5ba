/*
 * Wraps a TCP connection as an IPort that connects lazily. Read and Write open the connection when
 * it is closed, or on every call when ReOpenForRead or ReOpenForWrite is set.
 */
using System;
using System.Net.Sockets;

namespace EldaRix.IO.Ethernet
{
	public class TCPPort : IPort, IDisposable
	{
		public readonly string			Address;
		public readonly int				PortNumber;
		public bool ReOpenForWrite		{get;set;}
		public bool ReOpenForRead		{get;set;}
		public int ReadTimeout			{get;set;}
		public bool IsOpen
		{
			get
			{
				return !(m_client == null);
			}
		}
		protected TcpClient m_client;
		protected NetworkStream m_stream;
		public TCPPort(string address,int portnum)
		{
			Address = address;
			PortNumber = portnum;
			ReOpenForWrite = false;
			ReOpenForRead = false;
			ReadTimeout = 4000;
		}
		public void Close()
		{
			if(m_client != null)
			{
				m_client.Close();
				m_client = null;
			}
		}
		/// <summary>
		/// ReadTimeout (4000 ms by default) is copied to the stream here, so a later change applies
		/// only after the next Open.
		/// </summary>
		public bool Open()
		{
			Close();
			try
			{
				m_client = new TcpClient(Address,PortNumber);
				m_stream = m_client.GetStream();
				m_stream.ReadTimeout = ReadTimeout;
				return true;
			}
			catch(Exception e)
			{
				e.ToString();
				return false;
			}

		}
		public void Dispose()
		{
			Close();
		}
		/// <summary>
		/// A failed write closes the connection so the next call reconnects. The failed data is not
		/// sent again.
		/// </summary>
		public void Write(byte[] buffer, int offset, int size)
		{
			if(!IsOpen || ReOpenForWrite)
			{
				if(!Open())
				{
					return;
				}
			}
			try
			{
				m_stream.Write(buffer,offset,size);
			}
			catch(Exception e)
			{
				e.ToString();
				Close();
			}
		}
		/// <summary>
		/// Returns 0 both when connecting fails and when the read throws, so 0 does not tell a
		/// timeout apart from a closed peer.
		/// </summary>
		public int Read(byte[] buffer,int offset,int size)
		{
			if(!IsOpen || ReOpenForRead)
			{
				if(!Open())
				{
					return 0;
				}
			}
			try
			{
				return m_stream.Read(buffer,offset,size);
			}
			catch(Exception e)
			{
				e.ToString();
				return 0;
			}
		}
	}
}
