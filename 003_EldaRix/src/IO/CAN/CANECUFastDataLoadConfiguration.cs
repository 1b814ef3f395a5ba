/*
 * Describes one fast download job for an external process and runs it: the baud rates, title, raw
 * file size and a list of segment ranges are serialized to XML. StartFastLoad writes that XML to a
 * temp file and launches the process with the file's path as its argument. When the process exits,
 * fdprocess_Exited reads the result log the process wrote to LogFile and sets LastResult. It then
 * deletes the log and config files, raises Returned, and releases WaitForCompletion. Segment
 * ranges must be added before StartFastLoad, because they are serialized at that point.
 */
namespace EldaRix.IO.CAN
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Threading;

	using EldaRix.Collections;
	using EldaRix.Logging.Onboard;

	[XmlRoot("mclFastDownloadConfig")]
	public class CANECUFastDataLoadConfiguration
	{
		#region Declarations

		/// <summary>
		/// Set by fdprocess_Exited and waited on by WaitForCompletion; null when no started process
		/// is pending.
		/// </summary>
		protected ManualResetEvent m_processcompleteevent;

		
		#endregion Declarations


		#region Properties

		[XmlElement("rawSize")]
		public long RawFileSize { get; set; }

		[XmlElement("title")]
		public string Title { get; set; }

		[XmlIgnore]
		public CANBaudRate CommsSpeed { get; set; }

		/// <summary>
		/// Carries CommsSpeed through XML as its integer enum value, since the enum property itself
		/// is ignored by the serializer.
		/// </summary>
		[XmlElement("commsSpeed")]
		public int CommsSpeedValue 
		{ 
			get { return (int)CommsSpeed; } 
			set { CommsSpeed = (CANBaudRate)value; } 
		}

		[XmlIgnore]
		public CANBaudRate HighSpeed { get; set; }

		[XmlElement("loadSpeed")]
		public int HighSpeedValue
		{
			get { return (int)HighSpeed; }
			set { HighSpeed = (CANBaudRate)value; }
		}

		[XmlElement("outputFile")]
		public string OutputFile { get; set; }

		[XmlElement("logFile")]
		public string LogFile { get; set; }

		[XmlIgnore]
		public string ConfigFile { get; set; }

		[XmlIgnore]
		public CANECUFastDataLoadResultLog ResultLog { get; set; }

		/// <summary>
		/// Written only by the exit handler; it stays Unknown when the result log cannot be read.
		/// </summary>
		[XmlIgnore]
		public CANECUFastDataLoadProcessResult LastResult { get; protected set; }

		[XmlArray("segmentRanges")]
		[XmlArrayItem("segmentRange")]
		public SerializableLinkedList<SegmentRange> SegmentRanges { get; set; }
		#endregion Properties


		#region Events

		public event CANECUFastDataLoadReturned Returned;
		#endregion Events


		#region Variables

		public static string DefaultFastLoadProcessFilename = "MclFastDownload.exe";
		#endregion Variables


		#region Methods

		/// <summary>
		/// True for Success and for three named failure results, and false for every other result,
		/// including Unknown.
		/// </summary>
		public bool DidLoadPhaseComplete
		{
			get
			{
				if (this.LastResult == CANECUFastDataLoadProcessResult.Success ||
					this.LastResult == CANECUFastDataLoadProcessResult.FailedToDefaultECUSpeed ||
					this.LastResult == CANECUFastDataLoadProcessResult.FailedToDefaultInterfaceSpeed ||
					this.LastResult == CANECUFastDataLoadProcessResult.FailedToStopCapture)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Used by the XML serializer; it leaves SegmentRanges null, so the AddDataLoggerSectors
		/// overloads that append need the public constructor or a deserialized list.
		/// </summary>
		protected CANECUFastDataLoadConfiguration() { }
		public CANECUFastDataLoadConfiguration(CANBaudRate commspeed, CANBaudRate loadspeed, string title, long rawfilesize)
		{
			this.SegmentRanges = new SerializableLinkedList<SegmentRange>();

			this.CommsSpeed = commspeed;
			this.HighSpeed = loadspeed;
			this.Title = title;
			this.RawFileSize = rawfilesize;
		}

		public void AddDataLoggerSectors(DataLogger logger)
		{
			if (logger == null)
				return;

			this.AddDataLoggerSectors(logger.Sectors);
		}

		/// <summary>
		/// Discards any existing ranges and substitutes a single range from sector 0 covering
		/// TotalSectors; the ushort cast keeps only the low 16 bits of the count.
		/// </summary>
		public void AddDataLoggerSectorsForAll(DataLogger logger)
		{
			this.SegmentRanges = new SerializableLinkedList<SegmentRange>();
			this.SegmentRanges.AddLast(new SegmentRange(DataClass.Logger, 0, (ushort)logger.TotalSectors));
		}

		/// <summary>
		/// Coalesces runs of consecutive sector addresses into ranges and appends them after any
		/// existing ranges. For example, sectors 4, 5, 6 and 9 give (4, 3) and (9, 1). Order
		/// matters: an address that does not directly follow the current run starts a new range,
		/// even if an earlier range covers it.
		/// </summary>
		public void AddDataLoggerSectors(LinkedList<DataLoggerSector> sectors)
		{
			if (sectors == null)
				return;

			SegmentRange range = null;
			LinkedListNode<DataLoggerSector> node = sectors.First;
			while (node != null)
			{
				if (range == null)
				{
					range = new SegmentRange(DataClass.Logger, node.Value.SectorAddress, 1);
					this.SegmentRanges.AddLast(range);
				}
				else
				{
					if (node.Value.SectorAddress == (range.StartSegment + range.NumberSegments))
						range.NumberSegments++;
					else
					{
						range = new SegmentRange(DataClass.Logger, node.Value.SectorAddress, 1);
						this.SegmentRanges.AddLast(range);
					}
				}
				node = node.Next;
			}
		}

		/// <summary>
		/// A zero count adds nothing, so no empty range is serialized.
		/// </summary>
		public void AddDataLoggerSectors(UInt16 start, UInt16 nsegments)
		{
			if (nsegments < 1)
				return;
			
			SegmentRange range = new SegmentRange(DataClass.Logger, start, nsegments);
			this.SegmentRanges.AddLast(range);
		}

		public void AddDataLoggerSectors()
		{
			// Integer division drops a partial final segment: a RawFileSize of 200000 gives 3
			// segments, which cover 196608 bytes.
			UInt16 totalsegments = (UInt16)(this.RawFileSize / 65536);
			this.AddDataLoggerSectors(0, totalsegments); 
		}

		/// <summary>
		/// Each call creates fresh temp files. The output file is left in place for the caller,
		/// while the log and config files are deleted on exit.
		/// </summary>
		public bool StartFastLoad(string fastloadprocessfolder, string fastloadprocessfilename)
		{	
			this.OutputFile = Path.GetTempFileName();
			this.LogFile = Path.GetTempFileName();
			this.ConfigFile = Path.GetTempFileName();

			// If the config cannot be written, false is returned before any process is started.
			if (!XmlFiler<CANECUFastDataLoadConfiguration>.Write(this.ConfigFile, this))
				return false;

			try
			{
				Process p = new Process();
				p.StartInfo.FileName = Path.Combine(fastloadprocessfolder, fastloadprocessfilename);
				p.StartInfo.WorkingDirectory = fastloadprocessfolder;
				// The path is quoted so that a temp folder containing spaces reaches the process
				// as one argument.
				p.StartInfo.Arguments = string.Format("\"{0}\"", this.ConfigFile);
				p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
				// The wait handle is created before the start so a quick exit can signal it; it is
				// cleared if the start fails, so WaitForCompletion returns at once if no process
				// was started.
				this.m_processcompleteevent = new ManualResetEvent(false);
				// Without EnableRaisingEvents the Exited handler never runs, and WaitForCompletion
				// would block forever.
				p.EnableRaisingEvents = true;
				p.Exited += new EventHandler(fdprocess_Exited);

				if (!p.Start())
				{
					this.m_processcompleteevent = null;
					return false;
				}
			}
			catch
			{
				this.m_processcompleteevent = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Blocks until the exit handler signals, then closes and clears the handle, so a second
		/// call returns at once.
		/// </summary>
		public void WaitForCompletion()
		{
			if (this.m_processcompleteevent != null)
			{
				this.m_processcompleteevent.WaitOne();
				this.m_processcompleteevent.Close();
				this.m_processcompleteevent = null;
			}
		}

		/// <summary>
		/// Runs on a thread pool thread when the process exits. Subscribers to Returned are called
		/// before the wait handle is set, so WaitForCompletion returns only after they finish.
		/// </summary>
		private void fdprocess_Exited(object sender, EventArgs e)
		{
			this.LastResult = CANECUFastDataLoadProcessResult.Unknown;
			this.ResultLog = XmlFiler<CANECUFastDataLoadResultLog>.Read(this.LogFile);
			if (this.ResultLog != null)
				this.LastResult = this.ResultLog.Result;

			File.Delete(this.LogFile);
			File.Delete(this.ConfigFile);

			if (this.Returned != null)
				this.Returned(this.LastResult);

			if (this.m_processcompleteevent != null)
				this.m_processcompleteevent.Set();
		}

		/// <summary>
		/// Looks for the executable in the folder of the assembly that contains this code.
		/// </summary>
		public bool StartFastLoad(string fastloadprocessfilename)
		{
			string execpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			string execfolder = Path.GetDirectoryName(execpath);
			return this.StartFastLoad(execfolder, fastloadprocessfilename);
		}

		public bool StartFastLoad()
		{
			return this.StartFastLoad(DefaultFastLoadProcessFilename);
		}
		#endregion Methods


		#region Classes, Structs & Enumerations

		/// <summary>
		/// Holds one run of consecutive segments; each range is written as attributes on a
		/// segmentRange element.
		/// </summary>
		[XmlRoot("segmentRange")]
		public class SegmentRange
		{
			[XmlIgnore]
			public DataClass RangeDataClass { get; set; }

			[XmlAttribute("dataclass")]
			public int RangeDataClassValue 
			{
				get { return (int)this.RangeDataClass; }
				set { this.RangeDataClass = (DataClass)value; }
			}

			[XmlAttribute("start")]
			public UInt16 StartSegment { get; set; }

			[XmlAttribute("count")]
			public UInt16 NumberSegments { get; set; }

			/// <summary>
			/// Exists for the XML serializer.
			/// </summary>
			protected SegmentRange() { }
			public SegmentRange(DataClass dclass, UInt16 startseg, UInt16 nsegs)
			{
				this.RangeDataClass = dclass;
				this.StartSegment = startseg;
				this.NumberSegments = nsegs;
			}
		}
		#endregion Classes, Structs & Enumerations
	}
}
