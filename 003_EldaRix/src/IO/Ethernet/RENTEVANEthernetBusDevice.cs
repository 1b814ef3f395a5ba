/*
 * Discovers networked units by listening for UDP adverts on port 7749 on all local addresses. Each
 * datagram is decoded as ASCII and parsed as an advert. An advert from an address with no existing
 * sub-device becomes an MBETCPIPDevice, which is opened and, only if that succeeds, added to
 * SubDevices and announced through NewDeviceAdded. Receiving is asynchronous: the callback re-arms
 * itself after each datagram until Close disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;

namespace EldaRix.IO.Ethernet
{
	public class RENTEVANEthernetBusDevice : Device
	{
		static protected int						RENTEVANAdvertPort = 7749; // UDP
		public event DeviceEventHandler				NewDeviceAdded;
		protected UdpState							m_state;
		/// <summary>
		/// Passed as the async state so the callback can reach the client and the listening
		/// endpoint.
		/// </summary>
		protected class UdpState
		{
			public readonly RENTEVANEthernetBusDevice	Parent;
			public UdpClient						Client;
			public IPEndPoint						EndPoint;
			public UdpState(RENTEVANEthernetBusDevice parent)
			{
				Parent = parent;
			}
		}
		public RENTEVANEthernetBusDevice(Device parent) : base(parent)
		{
		}
		public override bool Open()
		{
			Close();
			OpenBase();
			try
			{
 				m_state = new UdpState(this);
				m_state.EndPoint = new IPEndPoint(IPAddress.Any,RENTEVANAdvertPort);
				m_state.Client = new UdpClient(m_state.EndPoint);
				m_state.Client.BeginReceive(new AsyncCallback(receivecallback),m_state);
				return true;
			}
			catch
			{
				return false;
			}
		}
		public override void Close()
		{
			base.Close();
			if(m_state != null)
			{
				m_state.Client.Close();
				m_state = null;
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread, so SubDevices changes and NewDeviceAdded handlers happen
		/// off the caller's thread. EndReceive replaces ep with the sender's endpoint. Datagrams
		/// that do not parse as adverts are dropped without notice.
		/// </summary>
		protected void receivecallback(IAsyncResult ar)
		{
			UdpState state = ar.AsyncState as UdpState;
			IPEndPoint ep = state.EndPoint;
			byte[] data;
			try
			{
				data = state.Client.EndReceive(ar,ref ep);
			}
			catch(ObjectDisposedException)
			{
				return;
			}
			if(data != null)
			{
				string str = Encoding.ASCII.GetString(data);
				RENTEVANDeviceAdvert advert = RENTEVANDeviceAdvert.TryParse(str);
				if(advert != null)
				{
					IPDevice dev = GetFirstDeviceWithIP(ep.Address);
					if(dev == null)
					{
						dev = new MBETCPIPDevice(this,ep,advert);       
						if(dev.Open())
						{
							SubDevices.AddLast(dev);
							OnNewDeviceAdded(dev);
						}
					}
				}
			}
			try
			{
				state.Client.BeginReceive(new AsyncCallback(receivecallback),state);
			}
			catch(ObjectDisposedException)
			{
				// Close ran while this advert was handled; listening ends here.
			}
		}
		/// <summary>
		/// Matches on address only, ignoring port. Returns null when no IPDevice child has that
		/// address.
		/// </summary>
		public IPDevice GetFirstDeviceWithIP(IPAddress addr)
		{
			IEnumerable<IPDevice> list = SubDevices.OfType<IPDevice>();
			if(list == null)
			{
				return null;
			}
			if(list.Count() == 0)
			{
				return null;
			}
			IEnumerable<IPDevice> condlist = list.Cast<IPDevice>().Where(e => e.EndPoint.Address.Equals(addr));
			if(condlist == null)
			{
				return null;
			}
			if(condlist.Count() == 0)
			{
				return null;
			}
			return condlist.First();
		}
		protected void OnNewDeviceAdded(IPDevice dev)
		{
			if(NewDeviceAdded != null)
			{
				NewDeviceAdded(dev);
			}
		}
	}
}
