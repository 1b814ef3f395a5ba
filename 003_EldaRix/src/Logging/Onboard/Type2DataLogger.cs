/*
 * Maps the Type2 onboard logger's flash layout, in 64 KiB sectors that each hold a 512-byte header
 * and then a data stream, and fetches those sectors from the ECU or a raw image into sector
 * objects. Reading from a device runs in paired steps: each Setup... method clears the ECU load
 * list and queues address ranges, and the matching GetLoaded... method rebuilds the same ranges to
 * pull the bytes back. The order is usage words, then headers of the sectors marked used, then
 * their data. Headers and data are also saved into RawDataFile at their device addresses, where
 * the sector class later parses them. Both Create overloads set the timebase and build the tick
 * interval table that turns each interval code into a tick count.
 */
using System;

namespace EldaRix.Logging.Onboard
{
  public class Type2DataLogger : DataLogger
  {
    #region public constants and variables

    /// <summary>
    /// Byte sizes of one channel record and one condition record in the header tables.
    /// </summary>
    public static int ChannelRecordLength = 4;

    public static int ConditionRecordLength = 6;

    /// <summary>
    /// Stream marker bytes: data frames alternate Even and Odd markers, Padding closes fixed-size
    /// and odd-length frames, and the Resume, ExtendedResume, Event and TickAdjust markers start
    /// the control frames parsed in Type2DataLoggerSector.ReadData.
    /// </summary>
    public static byte EvenFrameMarker = 0x5A;
    public static byte OddFrameMarker = 0xA5;
    public static byte PaddingFrameMarker = 0x66;
    public static byte ResumeFrameMarker = 0x33;
    public static byte TickAdjustMarker = 0x44;
    public static byte ExtendedResumeFrameMarker = 0x88;
    public static byte EventMarker = 0xCC;

    /// <summary>
    /// Each sector is 65536 bytes: a 512-byte header at offset 0, then 65024 bytes of data stream.
    /// </summary>
    public static int SectorSize = 65536;
    public static int SectorStatusSize = 2;
    public static int SectorHeaderSize = 512;
    public static int SectorDataSize = SectorSize - SectorHeaderSize;

    /// <summary>
    /// Both tables sit inside the header: conditions from byte 160 and channels from byte 256, so
    /// the 96 bytes between them hold 16 records of ConditionRecordLength.
    /// </summary>
    public static int ChannelTableOffset = 256;
    public static int ConditionTableOffset = 160;

    public static int DataStreamOffset = SectorHeaderSize;


    /// <summary>
    /// Values of the 2-byte status word at the start of each sector.
    /// </summary>
    public static ushort EmptySectorStatus = 0xFFFF;
    public static ushort ActiveSectorStatus = 0x7F7F;
    public static ushort UsedSectorStatus = 0x0000;


    /// <summary>
    /// Ticks per interval code, indexed by codes 0 to 28; filled by buildtickintervaltable and read
    /// by the sector parser for every frame.
    /// </summary>
    protected ushort[] m_tickintervaltable;

    #endregion

    #region public virtual properties

    public override DataLoggerType LoggerType
    {
      get
      {
        return DataLoggerType.Type2;
      }
    }

    public ushort[] TickIntervalTable
    {
      get
      {
        return m_tickintervaltable;
      }
    }
 
    /// <summary>
    /// Integer division drops any partial sector; for example 4 MiB gives 64 sectors.
    /// </summary>
    public override int TotalSectors
    {
      get
      {
        return (int)this.CapacityInBytes / Type2DataLogger.SectorSize;
      }
    }

    public override int SectorSizeInBytes
    {
      get
      {
        return Type2DataLogger.SectorSize;
      }
    }

    /// <summary>
    /// One 2-byte status word per sector; 64 sectors need 128 bytes.
    /// </summary>
    public override int SectorUsageUploadSize
    {
      get
      {
        return this.TotalSectors * Type2DataLogger.SectorStatusSize;
      }
    }

    public override int SectorHeaderSizeInBytes
    {
      get
      {
        return Type2DataLogger.SectorHeaderSize;
      }
    }

    #endregion

    #region public virtual methods

    public override DataLoggerStatus GetGeneralStatusFromCode(byte code)
    {
      return GetGeneralStatusFromType2Code(code);
    }

    /// <summary>
    /// Folds the device's detailed state codes into the shared status set; any code without a case
    /// maps to None.
    /// </summary>
    public static DataLoggerStatus GetGeneralStatusFromType2Code(byte code)
    {
      Type2DataLoggerStatus type2status = (Type2DataLoggerStatus)code;
      switch (type2status)
      {
        case Type2DataLoggerStatus.Initializing:
          return DataLoggerStatus.Initializing;
        case Type2DataLoggerStatus.Error:
          return DataLoggerStatus.Error;
        case Type2DataLoggerStatus.Idle:
          return DataLoggerStatus.Idle;
        case Type2DataLoggerStatus.StartingEraseAll:
        case Type2DataLoggerStatus.ErasingAll:
          return DataLoggerStatus.Erasing;
        case Type2DataLoggerStatus.PreparingToLog:
        case Type2DataLoggerStatus.WritingHeader:
          return DataLoggerStatus.StartingLogging;
        case Type2DataLoggerStatus.PreparingToStop:
        case Type2DataLoggerStatus.EndingLogging:
          return DataLoggerStatus.StoppingLogging;
        case Type2DataLoggerStatus.PreemptSectorErase:
        case Type2DataLoggerStatus.EndingSector:
        case Type2DataLoggerStatus.Logging:
          return DataLoggerStatus.Logging;
        case Type2DataLoggerStatus.Suspended:
          return DataLoggerStatus.Suspended;
        default:
          return DataLoggerStatus.None;
      }
    }

    public static uint GetChannelIntervalFromCode(Type2DataLoggerPeriod period)
    {
      return GetChannelIntervalFromCode((int)period);
    }

    /// <summary>
    /// Interval in milliseconds for codes 0 to 28, ascending; any other code returns 0.
    /// </summary>
    public static uint GetChannelIntervalFromCode(int code)
    {
      switch (code)
      {
        case 0:
          return 1;
        case 1:
          return 2;
        case 2:
          return 4;
        case 3:
          return 5;
        case 4:
          return 10;
        case 5:
          return 20;
        case 6:
          return 25;
        case 7:
          return 50;
        case 8:
          return 100;
        case 9:
          return 200;
        case 10:
          return 250;
        case 11:
          return 500;
        case 12:
          return 1000;
        case 13:
          return 2000;
        case 14:
          return 4000;
        case 15:
          return 5000;
        case 16:
          return 10000;
        case 17:
          return 15000;
        case 18:
          return 20000;
        case 19:
          return 30000;
        case 20:
          return 60000;
        case 21:
          return 120000;
        case 22:
          return 240000;
        case 23:
          return 300000;
        case 24:
          return 600000;
        case 25:
          return 900000;
        case 26:
          return 1200000;
        case 27:
          return 1800000;
        case 28:
          return 3600000;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Entries for codes outside MinimumChannelIntervalCode..MaximumChannelIntervalCode stay null,
    /// so the array always has 29 slots and the index equals the code.
    /// </summary>
    public string[] GetChannelIntervalSelectionList()
    {
      string[] intervallist = new string[29];
      
      for (int c = 0; c < 29; c++)
      {
        if (c >= this.MinimumChannelIntervalCode)
        {
          if (c > this.MaximumChannelIntervalCode)
          {
            break;
          }

          uint scantime = Type2DataLogger.GetChannelIntervalFromCode(c);
          string timestring = new TimeSpan(0, 0, 0, 0, (int)scantime).ToString();
          string displaystring;
          // Frequency is shown only down to 0.1 Hz; for example code 17 (15000 ms) gives about
          // 0.067 Hz and shows only "00:00:15".
          double freq = 1000.0 / scantime;
          string freqstring = String.Format("{0} Hz", freq);
          if (freq >= 0.1f)
          {
            displaystring = String.Format("{0} ({1})", timestring, freqstring);
          }
          else
          {
            displaystring = timestring;
          }
           
          intervallist[c] = displaystring;
        }
      }
      return intervallist;
    }

    public override void Reset()
    {
      base.Reset();
      this.m_tickintervaltable = null;
    }

    /// <summary>
    /// Reset runs first so a failed base Create leaves no table from a previous load.
    /// </summary>
    public override bool Create(EldaRix.IO.ECUSystem ecu)
    {
      this.Reset();
      if (!base.Create(ecu))
      {
        return false;
      }
      // Parameter1 is the high byte and Parameter2 the low byte; for example 0x00 and 0x0A give a
      // timebase of 10.
      this.m_timebase = (ushort)((this.Parameter1 << 8) + this.Parameter2);
      this.buildtickintervaltable();
      return true;
    }

    public bool Create(string pathname, EldaRix.EC3.Ec3Document template, 
      uint channels, uint conditions, ushort timebase)
    {
      return Create(pathname, template, channels, conditions, timebase, false);
    }

    /// <summary>
    /// Loads every sector header from the raw image; the result is false if any sector fails, but
    /// failed sectors are added only when forceallsectorload is set.
    /// </summary>
    public bool Create(string pathname, EldaRix.EC3.Ec3Document template, 
      uint channels, uint conditions, ushort timebase, bool forceallsectorload)
    {
      bool result = true;
      if (!Create(pathname, template, channels, conditions))
      {
        return false;
      }
      this.m_timebase = timebase;
      this.buildtickintervaltable();

      // read all available sectors from raw data
      bool sectorresult;
      int sectoraddress;
      // 64 KiB per sector, matching SectorSize.
      int totalsectors = (int)(this.CapacityInKb / 64);
      for (sectoraddress = 0; sectoraddress < totalsectors; sectoraddress++)
      {
        Type2DataLoggerSector sector = new Type2DataLoggerSector(this);
        sectorresult = sector.LoadHeaderFromRawData((ushort)sectoraddress, template);

        result &= sectorresult;
        if (sectorresult || forceallsectorload)
        {
          this.Sectors.AddLast(sector);
        }
      }

      return result;
    }

    /// <summary>
    /// m_timebase must be nonzero, because a zero value throws DivideByZeroException. With timebase
    /// 10, codes 0 to 3 (1 to 5 ms) give 0 ticks and are clamped to 1, so the minimum becomes 4.
    /// Codes from 25 (900000 ms, which is 90000 ticks) are clamped to 65535, so the maximum stays
    /// 24.
    /// </summary>
    protected void buildtickintervaltable()
    {
      this.MinimumChannelIntervalCode = 0;
      this.MaximumChannelIntervalCode = 255;
      this.m_tickintervaltable = new ushort[29];
      // Intervals ascend with the code, so zero-tick codes form a prefix and counting them gives
      // the first usable code. If no code lands in 1..65535 the maximum stays at 255.
      for (int c = 0; c < 29; c++)
      {
        uint intervalticks = Type2DataLogger.GetChannelIntervalFromCode(c);
        uint ticks = intervalticks / this.m_timebase;
        if (ticks == 0)
        {
          ticks = 1;
          this.MinimumChannelIntervalCode++;
        }
        else if (ticks > 65535)
        {
          // Clamped codes do not update the maximum, so they drop out of the selection list.
          ticks = 65535;
        }
        else
        {
          this.MaximumChannelIntervalCode = c;
        }
        // Every entry is at least 1, which keeps the modulo in the sector parser from dividing by
        // zero.
        this.m_tickintervaltable[c] = (ushort)(ticks & 0xffffu);
      }
    }

    #endregion

    #region protected virtual methods

    /// <summary>
    /// The status word is the first 2 bytes of the sector, addressed by sector number plus offset
    /// 0.
    /// </summary>
    protected void createstatuscommsobjects
      (ushort sector, out EldaRix.Data.Blob data, out EldaRix.IO.AddressRange addr)
    {
      addr = new EldaRix.IO.AddressRange();
      data = new EldaRix.Data.Blob();
      addr.FromStartAndSize(EldaRix.IO.DataClass.Logger, sector, 0, (ushort)Type2DataLogger.SectorStatusSize, false);
      data.Create(1, (uint)Type2DataLogger.SectorStatusSize, false);
    }

    protected void createheadercommsobjects
      (ushort sector, out EldaRix.Data.Blob data, out EldaRix.IO.AddressRange addr)
    {
      addr = new EldaRix.IO.AddressRange();
      data = new EldaRix.Data.Blob();
      addr.FromStartAndSize(EldaRix.IO.DataClass.Logger, sector, 0, (ushort)SectorHeaderSize, false);
      data.Create(1, (uint)SectorHeaderSize, false);
    }

    /// <summary>
    /// Covers only the data stream: from offset 512 for 65024 bytes, leaving out the header.
    /// </summary>
    protected void createdatastreamcommsobjects
      (ushort sector, out EldaRix.Data.Blob data, out EldaRix.IO.AddressRange addr)
    {
      addr = new EldaRix.IO.AddressRange();
      data = new EldaRix.Data.Blob();
      addr.FromStartAndSize(EldaRix.IO.DataClass.Logger, sector, (ushort)Type2DataLogger.DataStreamOffset, (ushort)SectorDataSize, false);
      data.Create(1, (uint)Type2DataLogger.SectorDataSize, false);
    }

    /// <summary>
    /// Covers the whole 64 KiB sector, header included, as offsets 0 through 0xFFFF.
    /// </summary>
    protected void createsegmentcommsobjects
      (ushort sector, out EldaRix.Data.Blob data, out EldaRix.IO.AddressRange addr)
    {
      addr = new EldaRix.IO.AddressRange();
      data = new EldaRix.Data.Blob();
      addr.FromStartAndEnd(EldaRix.IO.DataClass.Logger, sector, 0, 0xffff, false);
      data.Create(1, (uint)0x10000, false);
    }

    /// <summary>
    /// Queues one 2-byte status read per sector; GetLoadedSectorUsage reads them back after the ECU
    /// has loaded the list.
    /// </summary>
    public override void SetupLoadSectorUsage()
    {
      uint sectorcount = this.CapacityInBytes / (uint)Type2DataLogger.SectorSize;
      uint sectorindex;
      this.ECU.ClearLoadDataList();
      for (sectorindex = 0; sectorindex < sectorcount; sectorindex++)
      {
        EldaRix.Data.Blob data;
        EldaRix.IO.AddressRange addr;
        this.createstatuscommsobjects((ushort)sectorindex, out data, out addr);
        this.ECU.LoadAddressRange(addr);
      }
    }
    
    /// <summary>
    /// Returns the addresses of sectors whose status is UsedSectorStatus (0x0000); Active and Empty
    /// sectors are left out.
    /// </summary>
    public override System.Collections.Generic.LinkedList<ushort> GetLoadedSectorUsage()
    {
      System.Collections.Generic.LinkedList<ushort> results = new System.Collections.Generic.LinkedList<ushort>();

      uint sectorcount = this.CapacityInBytes / (uint)Type2DataLogger.SectorSize;
      uint sectorindex;
      for (sectorindex = 0; sectorindex < sectorcount; sectorindex++)
      {
        EldaRix.Data.Blob data;
        EldaRix.IO.AddressRange addr;
        this.createstatuscommsobjects((ushort)sectorindex, out data, out addr);
        this.ECU.GetLoadedData(data, addr, 0);
        if ((ushort)data.GetCellData() == Type2DataLogger.UsedSectorStatus)
        {
          results.AddLast((ushort)sectorindex);
        }
      }
      return results;
    }

    /// <summary>
    /// A null or empty list returns before anything changes, so the previous Sectors and
    /// RawDataFile are kept.
    /// </summary>
    public override void SetupLoadSectorHeaders(System.Collections.Generic.LinkedList<ushort> indexlist)
    {
      if (indexlist == null)
      {
        return;
      }
      if (indexlist.Count == 0)
      {
        return;
      }
      // Replaces the sector list and allocates a raw image as large as the device, so every saved
      // block lands at its own device address.
      this.Sectors = new System.Collections.Generic.LinkedList<DataLoggerSector>();
      this.RawDataFile = new EldaRix.Data.BinaryFile(this.CapacityInBytes);

      this.ECU.ClearLoadDataList();
      uint sectorcount = 0;
      System.Collections.Generic.LinkedListNode<ushort> indexnode = indexlist.First;
      EldaRix.Data.Blob data;
      EldaRix.IO.AddressRange addr;

      while (indexnode != null)
      {
        Type2DataLoggerSector newsector = new Type2DataLoggerSector(this);
        newsector.SectorAddress = indexnode.Value;
        this.Sectors.AddLast(newsector);
        this.createheadercommsobjects(indexnode.Value, out data, out addr);
        this.ECU.LoadAddressRange(addr);
        sectorcount++;
        indexnode = indexnode.Next;
      }
    }

    /// <summary>
    /// Each step ANDs into the result, so a failing sector clears the result but the remaining
    /// sectors are still read.
    /// </summary>
    public override bool GetLoadedSectorHeaders(EldaRix.EC3.Ec3Document template)
    {
      bool result = true;
      
      System.Collections.Generic.LinkedListNode<DataLoggerSector> sectornode = this.Sectors.First;
      EldaRix.Data.Blob data;
      EldaRix.IO.AddressRange addr;
      byte[] headerdata = new byte[Type2DataLogger.SectorHeaderSize];
      
      while (sectornode != null)
      {
        this.createheadercommsobjects(sectornode.Value.SectorAddress, out data, out addr);
        result &= this.ECU.GetLoadedData(data, addr, 0);
        // The 512-byte buffer is reused for every sector and is fully overwritten before each
        // parse.
        data.GetCellData(headerdata, 0, 0, (uint)SectorHeaderSize, false);

        result &= sectornode.Value.ReadHeader(headerdata, 0);
        result &= sectornode.Value.ReadChannelSetups(this.MaximumChannels, headerdata, Type2DataLogger.ChannelTableOffset);
        result &= sectornode.Value.ReadConditionSetups(this.MaximumConditions, headerdata, Type2DataLogger.ConditionTableOffset);
        // Saving at the header's own address puts it at SectorSize times the sector address in
        // RawDataFile, where LoadHeaderFromRawData reads it back.
        result &= this.RawDataFile.SaveBlob(data, addr, 0);
        sectornode = sectornode.Next;
      }

      // Runs once after all headers are parsed, and its result is ANDed in.
      result &= this.SynchronizeWithTemplate(template);
      return result;
    }

    /// <summary>
    /// Whole-sector mode fetches the 64 KiB segment including the header; otherwise only the
    /// 65024-byte stream is fetched.
    /// </summary>
    public override void SetupLoadSectorData(bool wholesector)
    {
      this.ECU.ClearLoadDataList();

      System.Collections.Generic.LinkedListNode<DataLoggerSector> sectornode = this.Sectors.First;
      EldaRix.Data.Blob data;
      EldaRix.IO.AddressRange addr;
      while (sectornode != null)
      {
        if (!wholesector)
        {
          this.createdatastreamcommsobjects(sectornode.Value.SectorAddress, out data, out addr);
        }
        else
        {
          this.createsegmentcommsobjects(sectornode.Value.SectorAddress, out data, out addr);
        }
        this.ECU.LoadAddressRange(addr);
        sectornode = sectornode.Next;
      }
    }

    /// <summary>
    /// Rebuilds the same ranges SetupLoadSectorData queued, so wholesector must match the value
    /// used there.
    /// </summary>
    public override bool GetLoadedSectorData(bool wholesector)
    {
      bool result = true;

      System.Collections.Generic.LinkedListNode<DataLoggerSector> sectornode = this.Sectors.First;
      EldaRix.Data.Blob data;
      EldaRix.IO.AddressRange addr;
      byte[] sectordata = new byte[Type2DataLogger.SectorDataSize];

      while (sectornode != null)
      {
        if (!wholesector)
        {
          this.createdatastreamcommsobjects(sectornode.Value.SectorAddress, out data, out addr);
        }
        else
        {
          this.createsegmentcommsobjects(sectornode.Value.SectorAddress, out data, out addr);
        }
        result &= this.ECU.GetLoadedData(data, addr, 0);
        if (!wholesector)
        {
          data.GetCellData(sectordata, 0, 0, (uint)SectorDataSize, false);
        }
        else
        {
          // In a whole-segment blob the stream starts after the 512-byte header.
          data.GetCellData(sectordata, 0, (uint)DataStreamOffset, (uint)SectorDataSize, false);
        }

        // Saves the block at its device address, so LoadDataOnlyFromRawData finds the stream at
        // SectorSize times the sector address plus 512.
        result &= this.RawDataFile.SaveBlob(data, addr, 0);
        sectornode = sectornode.Next;
      }

      return result;
    }
    
    #endregion
  }
}
