/*
 * Writes the header of each logger file slot on the device to a CSV file, one row per slot. Only
 * the online path does any work; the offline runner is empty. It stops logging, then reads the
 * logger properties to size the scan. For each slot it reads a 17-byte header, decodes it, and
 * writes either the decoded fields or a failure note. Cancellation is checked between slots.
 */
using System;
using System.Threading;
using EldaRix.VirtualECUManagement;
using EldaRix.IO;
using System.IO;

namespace EldaRix.Logging.Onboard
{
	public class Type3DiskLoggerSpanDebugTask : Type3DiskLoggerTaskBase
	{
		public String OutputPath { get; protected set; }

		public Type3DiskLoggerSpanDebugTask(VirtualECUDevice vecu, String outputpath)
			: base(vecu)
		{
			OutputPath = outputpath;
		}
		public Type3DiskLoggerSpanDebugTask(ECUSystem ecu, String outputpath)
			:base(ecu)
		{
			OutputPath = outputpath;
		}
		public Type3DiskLoggerSpanDebugTask(String inputfolder, String outputpath)
			:base(inputfolder)
		{
			OutputPath = outputpath;
		}
		protected override void runonline()
		{
			ECU.StopLogging();
			ECUSystem.DataLoggerProperties props = ECUSystem.DataLoggerProperties.GetLoggerProperties(ECU);
			if (props == null)
			{
				//Uh oh!
				return;
			}
			StreamWriter stream = null;
			try
			{
				stream = File.CreateText(OutputPath);
			}
			catch
			{
				return;
			}
			// The slot count is the capacity divided by 128, so a capacity of 1024 gives 8 slots,
			// numbered 0 to 7.
			UInt32 count = props.Capacity >> 7;
			notifyprogress(0, count, 0.0);
			stream.WriteLine("File#,Session,Index,Date/Time,Start-Event,Revision");
			Byte[] headerdata = new Byte[17];
			SystemResult res;
			for (UInt32 n = 0; n < count && !m_cancel; n++)
			{
				stream.Write(String.Format("0x{0:X08}", n));

				stream.Write(",");

				Int32 errretry = 0;
				Type3LoggerFileHeader header = null;
				// Each slot gets up to four attempts, because the post-increment test lets
				// errretry reach 3 before the loop stops. Each undecoded attempt is followed by a
				// 5 ms pause.
				do
				{
					headerdata = new Byte[17];
					res = ECU.ReadDiskLoggerFileHeader(n, headerdata);
					if (res == SystemResult.Success)
						header = Type3LoggerFileHeader.FromBytes(headerdata, n);
					if (header == null)
						Thread.Sleep(5);
				} while (header == null && errretry++ < 3);

				// A comms failure is reported ahead of a decode failure. A good row holds five
				// decoded fields followed by all 17 raw header bytes in hex.
				if (res != SystemResult.Success)
				{
					stream.Write("Failed to read with result ");
					stream.Write(res.ToString());
				}
				else if (header == null)
				{
					//Unable to decode.
					stream.Write("Fail, Fail, Fail, Fail, Fail");
				}
				else
				{
					stream.Write(header.Session.ToString());
					stream.Write(",");
					stream.Write(header.SessionIndex.ToString());
					stream.Write(",");
					stream.Write(header.StartDateTime.ToString("yyyy-MM-dd_HH:mm:ss.fff"));
					stream.Write(",");
					stream.Write(header.StartEvent.ToString());
					stream.Write(",");
					stream.Write(header.Revision.ToString());
					for (Int32 i = 0; i < 17; i++)
					{
						stream.Write(",");
						stream.Write("0x{0:X02}", headerdata[i]);
					}
				}
				stream.WriteLine();
				notifyprogress(n, count, n);
			}
			notifyprogress(count - 1, count, count);
			stream.Flush();
			stream.Close();
		}
		protected override void runoffline()
		{
		}
	}
}
