/*
 * Abstract device reached over IP, which needs a non-null endpoint at construction.
 */
using System.Net;

namespace EldaRix.IO.Ethernet
{
	public abstract class IPDevice : Device
	{
		public IPEndPoint EndPoint {get;protected set;}
		public IPDevice(Device parent,IPEndPoint e) : base(parent)
		{
			if(e == null)
			{
				throw new System.Exception("IPDevice() - with no endpoint.");
			}
			EndPoint = e;
		}
	}
}
