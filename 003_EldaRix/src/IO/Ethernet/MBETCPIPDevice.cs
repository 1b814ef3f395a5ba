/*
 * Talks to one networked unit over TCP, built from an advert that RENTEVANEthernetBusDevice
 * receives. Open connects to the endpoint's address on the fixed port 7750, whatever port the
 * endpoint holds, and then sends a login. Close sends a logout before dropping the socket. Each
 * request writes a directive byte and reads a reply whose first byte is a status code. That code
 * is mapped to a DeviceResult, and ValidateResponse checks it together with the reply length.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace EldaRix.IO.Ethernet
{
	public class MBETCPIPDevice :  IPDevice
	{
		static protected int			RENTEVANCommsPort = 7750; // TCP
		public static int				TestBufferSize = 200;
		public static int				DirectResponseTimeout = 1000;
		protected RENTEVANDeviceAdvert		m_advert;
		protected TcpClient				m_client;
		public MBETCPIPDevice(Device parent,System.Net.IPEndPoint e,RENTEVANDeviceAdvert advert) : base(parent,e)
		{
			if(advert == null)
			{
				throw new System.Exception("MBETCPIPDevice() - must be created from an advert.");
			}
			m_advert = advert;
		}
		public bool IsOpen
		{
			get
			{
				if(m_client == null)
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Any earlier connection is closed first. A timeout or socket error during connect or
		/// login throws, and is returned as false.
		/// </summary>
		public override bool Open()
		{
			Close();
			OpenBase();
			try
			{
				m_client = new TcpClient();
				m_client.Connect(EndPoint.Address,RENTEVANCommsPort);
				if(LogIn() != DeviceResult.Success)
				{
					return false;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Logout failures are ignored, so the socket is closed and IsOpen turns false either way.
		/// </summary>
		public override void Close()
		{
			if(m_client != null)
			{
				try
				{
					LogOut();
				}
				catch
				{
				}
				m_client.Close();
				m_client = null;
			}
			base.Close();
		}
		/// <summary>
		/// Sends 16 bytes: the directive, then up to 15 ASCII bytes of this machine's name,
		/// zero-filled. The reply is a single status byte. ReadByte returns -1 when the peer has
		/// ended the stream, reported as NoResponse, while an expired timeout throws instead.
		/// </summary>
		public DeviceResult LogIn()
		{
			if(!IsOpen)
			{
				return DeviceResult.NoPort;
			}
			NetworkStream ns = m_client.GetStream();
			byte[] data = new byte[16];
			data[0] = (byte)RENTEVANEthernetDirectives.LogIn;
			Encoding.ASCII.GetBytes(System.Environment.MachineName,0,Math.Min(15,System.Environment.MachineName.Length),data,1);
			ns.Write(data,0,data.Length);
			ns.ReadTimeout = DirectResponseTimeout;
			int n_read = ns.ReadByte();
			if(n_read < 0)
			{
				return DeviceResult.NoResponse;
			}
			return RENTEVANEthernetResultToDeviceResult((byte)n_read);
		}
		/// <summary>
		/// Uses the same 16-byte frame and one-byte reply as LogIn, with the logout directive.
		/// </summary>
		public DeviceResult LogOut()
		{
			if(!IsOpen)
			{
				return DeviceResult.NoPort;
			}
			NetworkStream ns = m_client.GetStream();
			byte[] data = new byte[16];
			data[0] = (byte)RENTEVANEthernetDirectives.LogOut;
			Encoding.ASCII.GetBytes(System.Environment.MachineName,0,Math.Min(15,System.Environment.MachineName.Length),data,1);
			ns.Write(data,0,data.Length);
			ns.ReadTimeout = DirectResponseTimeout;
			int n_read = ns.ReadByte();
			if(n_read < 0)
			{
				return DeviceResult.NoResponse;
			}
			return RENTEVANEthernetResultToDeviceResult((byte)n_read);
		}
		/// <summary>
		/// The reply is a status byte plus 15 ASCII name bytes. ValidateResponse requires all 16
		/// from a single Read, so a reply split across reads gives ShortResponse.
		/// </summary>
		public DeviceResult GetHostName(out string name)
		{
			name = null;
			if(!IsOpen)
			{
				return DeviceResult.NoPort;
			}
			NetworkStream ns = m_client.GetStream();
			ns.WriteByte((byte)RENTEVANEthernetDirectives.GetHostName);
			byte[] response = new byte[16];
			ns.ReadTimeout = DirectResponseTimeout;
			int n_read = ns.Read(response,0,response.Length);
			DeviceResult dr = ValidateResponse(response,n_read);
			if(dr != DeviceResult.Success)
			{
				return dr;
			}
			name = Encoding.ASCII.GetString(response,1,15);
			return DeviceResult.Success;
		}
		/// <summary>
		/// The reply is a status byte plus the nine identifier characters, the length GetModel and
		/// GetFirmwareVersion need.
		/// </summary>
		public DeviceResult GetIdentifier(out string identifier)
		{
			identifier = null;
			if(!IsOpen)
			{
				return DeviceResult.NoPort;
			}
			NetworkStream ns = m_client.GetStream();
			ns.WriteByte((byte)RENTEVANEthernetDirectives.GetIdentifier);
			byte[] response = new byte[10];
			ns.ReadTimeout = DirectResponseTimeout;
			int n_read = ns.Read(response,0,response.Length);
			DeviceResult dr = ValidateResponse(response,n_read);
			if(dr != DeviceResult.Success)
			{
				return dr;
			}
			identifier = Encoding.ASCII.GetString(response,1,9);
			return DeviceResult.Success;
		}
		public void StartTestBroadcast()
		{
			if(!IsOpen)
			{
				return;
			}
			NetworkStream ns = m_client.GetStream();
			ns.WriteByte((byte)RENTEVANEthernetDirectives.StartTestTransmit);
		}
		/// <summary>
		/// Waits up to 5 seconds and returns only the bytes that arrived, or an empty array if the
		/// stream reports its end.
		/// </summary>
		public byte[] TestRead()
		{
			if(!IsOpen)
			{
				return null;
			}
			byte[] data = new byte[TestBufferSize];
			NetworkStream ns = m_client.GetStream();
			ns.ReadTimeout = 5000;
			int n_read = ns.Read(data,0,TestBufferSize);
			Array.Resize<byte>(ref data,n_read);
			return data;
		}
		/// <summary>
		/// Uses the whole buffer length as the minimum, so every byte of the expected reply must
		/// have arrived.
		/// </summary>
		public static DeviceResult ValidateResponse(byte[] response,int nread)
		{
			return ValidateResponse(response,nread,response.Length);
		}
		/// <summary>
		/// The checks run in order. Zero bytes read gives NoResponse, and a failure status is
		/// returned even when the reply is short. Only a success status is then checked against
		/// min: a 16-byte buffer with 10 bytes read and status Success gives ShortResponse.
		/// </summary>
		public static DeviceResult ValidateResponse(byte[] response,int nread,int min)
		{
			if(response == null)
			{
				throw new Exception("MBETCPIPDevice.ValidateResponse() - with no response buffer.");
			}
			if(response.Length == 0)
			{
				throw new Exception("MBETCPIPDevice.ValidateResponse() - with zero length response buffer.");
			}
			if(nread == 0)
			{
				return DeviceResult.NoResponse;
			}
			DeviceResult dr = RENTEVANEthernetResultToDeviceResult(response[0]);
			if(dr != DeviceResult.Success)
			{
				return dr;
			}
			if(nread < min)
			{
				return DeviceResult.ShortResponse;
			}
			return DeviceResult.Success;
		}
		/// <summary>
		/// Codes other than the three known ones all become Failed.
		/// </summary>
		public static DeviceResult RENTEVANEthernetResultToDeviceResult(byte er)
		{
			switch((RENTEVANEthernetResult)er)
			{
				case RENTEVANEthernetResult.Success:
					return DeviceResult.Success;
				case RENTEVANEthernetResult.InvalidParameters:
					return DeviceResult.ParametersInvalid;
				case RENTEVANEthernetResult.NotSupported:
					return DeviceResult.NoSupport;
				default:
					return DeviceResult.Failed;
			}
		}
	}
}
