/*
 * Holds one Type2 sector: its status word, header fields, channel and condition tables, and the
 * frames decoded from its data stream. Headers come from a 512-byte buffer supplied by the logger
 * or from the parent's RawDataFile through LoadHeaderFromRawData. Data is decoded by ReadData,
 * which needs the channel table already read plus the parent's tick interval table and timebase.
 * ReadData walks the stream one tick at a time, working out from the channel intervals which
 * channels are due and so how many bytes each frame holds. The channel table must therefore match
 * what the logger wrote, or frames go out of step.
 */
using System;
using System.Collections.Generic;

namespace EldaRix.Logging.Onboard
{
  public class Type2DataLoggerSector : DataLoggerSector
  {
    #region public variables

    /// <summary>
    /// Raw 2-byte status read from header bytes 0 and 1; see SectorStatusType.
    /// </summary>
    public ushort SectorStatus;

    public uint StartOffset;

    public ushort GPSWeek;

    public float GPSTimeOfWeek;

    public byte GPSBaseDate;

    public ushort VehicleShortIdNumber;

    public ushort EngineShortIdNumber;

    public ushort InitState;

    public ushort ResetState;

    public string SoftwareId;

    public uint PowerOnTime;

    public ushort WriteSeg;

    public ushort WriteOffset;

    public string EndString;

    #endregion

    #region public virtual properties

    /// <summary>
    /// Maps only the three known status words; any other value is Invalid.
    /// </summary>
    public Type2DataLoggerSectorStatus SectorStatusType
    {
      get
      {
        switch (SectorStatus)
        {
          case 0:
            return Type2DataLoggerSectorStatus.Used;
          case 0x7F7F:
            return Type2DataLoggerSectorStatus.Active;
          case 0xFFFF:
            return Type2DataLoggerSectorStatus.Empty;
          default:
            return Type2DataLoggerSectorStatus.Invalid;
        }
      }
    }

    /// <summary>
    /// Active sectors count as used, as well as Used ones; Empty and Invalid do not.
    /// </summary>
    public override bool IsUsed
    {
      get
      {
        if ((SectorStatusType != Type2DataLoggerSectorStatus.Empty) && (SectorStatusType != Type2DataLoggerSectorStatus.Invalid))
        {
          return true;
        }
        return false;
      }
    }
    
    #endregion

    #region constructor and public methods

    public Type2DataLoggerSector(EldaRix.Logging.Onboard.DataLogger owner)
      : base(owner)
    {
      Clear();
    }


    public override void Clear()
    {
      base.Clear();
      SectorStatus= Type2DataLogger.EmptySectorStatus;
      StartOffset = 0;
      GPSWeek = 0;
      GPSTimeOfWeek = 0;
      GPSBaseDate = 0;
      VehicleShortIdNumber = 0;
      EngineShortIdNumber = 0;
    }

    public override int RecordLength
    {
      get { return Type2DataLogger.SectorHeaderSize; }
    }

    public override string ExtendedCSVHeaderInfoString
    {
      get
      {
        return "";
      }
    }

	  public override string ExtendedCSVSectorHeader
	  {
		  get
      {
        return "Calc. GPS Week#, Calc. GPS Time of Week, Vehicle Id#, Engine Id#";
      }
	  }

    /// <summary>
    /// eventtime and StartOffset are in milliseconds and GPSTimeOfWeek in seconds, with 604800
    /// seconds per GPS week. Example: StartOffset 1000, eventtime 11000 and time of week 604795
    /// give 604805 s, which rolls over to week GPSWeek+1 at 5 s.
    /// </summary>
    public override string GetExtendedCSVSectorData(uint eventtime)
    {
      double eventtimeoffset = ((double)eventtime - (double)StartOffset) / 1000;
      double sectorgpstow = GPSTimeOfWeek + eventtimeoffset;
      int sectorgpsweek = (int)(sectorgpstow / 604800);
      sectorgpstow -= (sectorgpsweek * 604800);
      sectorgpsweek += GPSWeek;
      return String.Format("{0}, {1}, {2}, {3}", sectorgpsweek, sectorgpstow, VehicleShortIdNumber, EngineShortIdNumber);
    }


    public override uint StartOffsetFromPowerOn
    {
      get
      {
        return StartOffset;
      }
    }
    

    /// <summary>
    /// Writes header bytes 0 to 33 only, all multibyte values little-endian; bytes from 34 on are
    /// left as they were in data.
    /// </summary>
    public override void WriteHeader(byte[] data, int offset)
    {
      //status word
      data[offset] = (byte)(SectorStatus & 0xFF);
      data[offset + 1] = (byte)(SectorStatus >> 8);

      //session Id
      data[offset + 2] = (byte)(SessionIndex & 0xFF);
      data[offset + 3] = (byte)(SessionIndex >> 8);

      //sector Id
      data[offset + 4] = (byte)(SectorIndex & 0xFF);
      data[offset + 5] = (byte)(SectorIndex >> 8);

      //sector Start Offset
      data[offset + 6] = (byte)(StartOffset & 0xFF);
      data[offset + 7] = (byte)(StartOffset >> 8);
      data[offset + 8] = (byte)(StartOffset >> 16);
      data[offset + 9] = (byte)(StartOffset >> 24);

      //GPS Week #
      data[offset + 10] = (byte)(GPSWeek & 0xFF);
      data[offset + 11] = (byte)(GPSWeek >> 8);

      //GPS Time of Week
      ByteFloatConverter.FloatToBytes(GPSTimeOfWeek, data, offset + 12, false);

      //GPS Base Date
      data[offset + 16] = GPSBaseDate;

      //some unknown padding..
      for (int i = 17; i <= 29; i++)
      {
        data[offset + i] = 0xFF;
      }

      //Vehicle Id
      data[offset + 30] = (byte)(VehicleShortIdNumber & 0xFF);
      data[offset + 31] = (byte)(VehicleShortIdNumber >> 8);

      //Engine Id
      data[offset + 32] = (byte)(EngineShortIdNumber & 0xFF);
      data[offset + 33] = (byte)(EngineShortIdNumber >> 8);
    }

    /// <summary>
    /// Only null is checked: data must hold at least offset+55 bytes, or indexing throws. Multibyte
    /// fields are little-endian, so for example bytes 0x34, 0x12 read as 0x1234. Once data is
    /// non-null the method always returns true.
    /// </summary>
    public override bool ReadHeader(byte[] data, int offset)
    {
      if (data == null)
      {
        return false;
      }

      SectorStatus  = (ushort)(data[offset] + (data[offset + 1] << 8));
      SessionIndex  = (ushort)(data[offset + 2] + (data[offset + 3] << 8));
      SectorIndex   = (ushort)(data[offset + 4] + (data[offset + 5] << 8));
      StartOffset   = (uint)(data[offset + 6] + (data[offset + 7] << 8) + (data[offset + 8] << 16) + (data[offset + 9] << 24));
      
      GPSWeek        = (ushort)(data[offset + 10] + (data[offset + 11] << 8));
      GPSTimeOfWeek  = ByteFloatConverter.BytesToFloat(data, offset + 12, false);
      GPSBaseDate    = data[offset + 16];
      VehicleShortIdNumber = (ushort)(data[offset + 30] + (data[offset + 31] << 8));
      EngineShortIdNumber  = (ushort)(data[offset + 32] + (data[offset + 33] << 8));
      
      InitState = (ushort)(data[offset + 34] + (data[offset + 35] << 8));
      ResetState = (ushort)(data[offset + 36] + (data[offset + 37] << 8));
      
      // Bytes 38 to 41 hold a 4-character id; any byte below 32 is shown as '.'.
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      for (int i = 0; i < 4; i++)
      {
        sb.Append((char)((data[offset + 38 + i] >= 32) ? data[offset + 38 + i] : (byte)'.'));
      }
      SoftwareId = sb.ToString();

      // Bytes 50 and 51 are skipped; bytes 52 to 54 hold a 3-character end string, built the same
      // way.
      PowerOnTime = (uint)(data[offset + 42] + (data[offset + 43] << 8) + (data[offset + 44] << 16) + (data[offset + 45] << 24));
      WriteSeg  = (ushort)(data[offset + 46] + (data[offset + 47] << 8));
      WriteOffset = (ushort)(data[offset + 48] + (data[offset + 49] << 8));

      sb = new System.Text.StringBuilder();
      for (int i = 0; i < 3; i++)
      {
        sb.Append((char)((data[offset + 52 + i] >= 32) ? data[offset + 52 + i] : (byte)'.'));
      }
      EndString = sb.ToString();
      return true;
    }

    /// <summary>
    /// Records are appended to Channels in table order, and ReadData depends on that order. The
    /// check covers only each record's start, and the records added before a false return stay in
    /// the list.
    /// </summary>
    public override bool ReadChannelSetups(uint nchannels, byte[] headerdata, int offset)
    {
      if (headerdata == null)
      {
        return false;
      }
      int i;
      int channeloffset = offset;
      for (i = 0; i < nchannels; i++)
      {
        if (channeloffset >= headerdata.Length)
        {
          return false;
        }
        EldaRix.Logging.Onboard.Type2ChannelRecord newrecord = new Type2ChannelRecord();
        this.Channels.AddLast(newrecord);
        newrecord.Read(headerdata, channeloffset);
        channeloffset += newrecord.RecordLength;
      }
      return true;
    }

    /// <summary>
    /// Same walk as ReadChannelSetups, appending to Conditions.
    /// </summary>
    public override bool ReadConditionSetups(uint nconditions, byte[] headerdata, int offset)
    {
      if (headerdata == null)
      {
        return false;
      }
      int i;
      int conditionoffset = offset;
      for (i = 0; i < nconditions; i++)
      {
        if (conditionoffset >= headerdata.Length)
        {
          return false;
        }
        EldaRix.Logging.Onboard.Type2ConditionRecord newrecord = new Type2ConditionRecord();
        this.Conditions.AddLast(newrecord);
        newrecord.Read(headerdata, conditionoffset);
        conditionoffset += newrecord.RecordLength;
      }
      return true;
    }

    /// <summary>
    /// data is a whole-device image. For sector 3 the stream runs from 0x30000+512 = 197120 to
    /// 197120+65023 = 262143.
    /// </summary>
    public override bool ReadDataFromAllSectorData(byte[] data)
    {
       UInt32 startoffset = (uint)((UInt32)(this.SectorAddress << 16) + Type2DataLogger.DataStreamOffset);
       UInt32 endoffset = (uint)(startoffset + Type2DataLogger.SectorDataSize - 1);
       return ReadData(this.Parent, data, startoffset, endoffset);
    }

    public override bool ReadData(EldaRix.Logging.Onboard.DataLogger parentlogger, byte[] data, uint startoffset, uint endoffset)
    {
      //see if there is a parent logger
      EldaRix.Logging.Onboard.Type2DataLogger parent = parentlogger as Type2DataLogger;
      // Both data and endoffset are inclusive bounds, so data must extend past endoffset.
      if (parentlogger == null)
      {
        return false;
      }

      //see if we have any channel records first
      if (Channels.Count == 0)
      {
        return false;
      }
      
      //make local copies of the Tick interval and Timebase tables
      ushort[] tickintervaltable = parent.TickIntervalTable;
      ushort timebase = parent.Timebase;

      if (data == null)
      {
        return false;
      }
      if (((uint)data.Length <= endoffset) || (endoffset < startoffset))
      {
        return false;
      }

      DataLoggerFrame newframe;
      DataLoggerEvent newevent;
      Type2ChannelRecord channelrecord;

      UInt32 eventtick;
      UInt32 j;
      UInt32 c;
      UInt32 datalen;
      UInt32 tick = 0;
      UInt32 cycle = 0;
      UInt32 cyclecount = 0;
      bool paddingfound;
      bool result = true;
      bool fieldbyte = false;

      System.Collections.Generic.LinkedListNode<DataLoggerChannelRecord> node;
      
      ushort eventtickms = 0;

      // Counts the active channels: those with a source type and an interval code below 29. With
      // none, no frame could be sized.
      int slowestinterval = 0;
      node = Channels.First;
      while (node != null)
      {
        channelrecord = node.Value as Type2ChannelRecord;
        if (channelrecord.SourceType != DataLoggerSourceDataType.None)
        {
          if (channelrecord.IntervalCode < 29)
          {
            slowestinterval++;
          }
        }
        node = node.Next;
      }

      if (slowestinterval < 1)
      {
        return false;
      }

      // eventtick is in milliseconds, starting at the sector's offset from power-on and advancing
      // by timebase each tick.
      eventtick = StartOffset;
      timebase = parent.Timebase;
      tick = cycle = 0;

      c = startoffset;

      while (c <= endoffset)
      {
        // detect tick adjust marker, in case we are in a data stream without resume frame (e.g., extracted from eeprom device)
        if (cycle == 0 && data[c] == Type2DataLogger.TickAdjustMarker)
        {
          if (c + 5 > endoffset)
          {
            break;
          }
          tick = data[c + 1];
          tick += ((UInt32)data[c + 2] << 8);
          tick += ((UInt32)data[c + 3] << 16);
          tick += ((UInt32)data[c + 4] << 24);
      
          if (data[c + 5] != Type2DataLogger.PaddingFrameMarker)
          {
            // invalid TickAdjust marker
            break;
          }
      
          c += 6;
          if (c > endoffset)
          {
            break;
          }
        }


        // Resume and ExtendedResume frames take 6 or 8 bytes: marker, 4-byte little-endian time,
        // an optional 2-byte millisecond field, then padding. Event frames use the 8-byte form.
        if ((data[c] == Type2DataLogger.ResumeFrameMarker) || (data[c] == Type2DataLogger.ExtendedResumeFrameMarker) || (data[c] == Type2DataLogger.EventMarker))
        {
          datalen = 6u;
          if ((data[c] == Type2DataLogger.ExtendedResumeFrameMarker) || (data[c] == Type2DataLogger.EventMarker))
          {
            datalen = 8u;
          }
          if (c + datalen - 1 > endoffset)
          {
            break;
          }

          eventtick = data[c + 1];
          eventtick += ((UInt32)data[c + 2] << 8);
          eventtick += ((UInt32)data[c + 3] << 16);
          eventtick += ((UInt32)data[c + 4] << 24);
          
          if (datalen == 8u)
          {
            eventtickms = (ushort)(data[c + 5]);
            eventtickms += (ushort)(data[c + 6] << 8);
          }

          newframe = new DataLoggerFrame();
          newframe.Events = new LinkedList<DataLoggerEvent>();
          Frames.AddLast(newframe);
          // A missing trailing padding byte is tolerated only for Event frames. For the others, an
          // error event goes into the frame already added to Frames, and parsing stops with a
          // false result.
          if (data[c + datalen - 1] != Type2DataLogger.PaddingFrameMarker)
          {
            if (data[c] != Type2DataLogger.EventMarker)
            {
              newevent = new DataLoggerEvent();
              newevent.Type = DataLoggerEventType.ControlPaddingError;
              newevent.Data = data[c];
              newframe.Events.AddLast(newevent);
              result = false;
              break;
            }
          }
          c += datalen;
          newframe.TimeStamp = eventtick;
          newframe.ExtendedTime = eventtickms;
          // Computed after c has advanced, so the address points just past the control frame; this
          // assumes startoffset is the start of the sector's stream.
          newframe.Address = ((UInt32)SectorAddress << 16) //Segment base in memory
                           + (c - startoffset)           //+ byte offset within sector data stream
                           + (UInt32)Type2DataLogger.DataStreamOffset; //+ offset to start of data stream
          newevent = new DataLoggerEvent();
          newevent.Data = eventtick;
          newevent.Type = DataLoggerEventType.Resume;
          newframe.Events.AddLast(newevent);

          // Resetting cycle to 0 makes the next data frame a full frame carrying every active
          // channel.
          tick = cycle = 0;
        }
        
        // Sums the byte widths of the channels due on this tick: a channel is due when the tick is
        // a multiple of its interval, and all are due on the first frame. Top16Only types store
        // only 2 bytes.
        cyclecount = 0;
        node = Channels.First;
        while (node != null)
        {
          channelrecord = node.Value as Type2ChannelRecord;
          if (channelrecord.SourceType != DataLoggerSourceDataType.None)
          {
            if (channelrecord.IntervalCode < 29)
            {
              if ((tick % tickintervaltable[channelrecord.IntervalCode] == 0) || (cycle == 0))
              {
                switch (channelrecord.SourceType)
                {
                  case DataLoggerSourceDataType.Data_8bit:
                  case DataLoggerSourceDataType.Data_8bit_Field:
                    cyclecount += 1;
                    break;
                  case DataLoggerSourceDataType.Data_24bit:
                    cyclecount += 3;
                    break;
                  case DataLoggerSourceDataType.Data_32bit:
                    cyclecount += 4;
                    break;          
                  case DataLoggerSourceDataType.Data_16bit:
                  case DataLoggerSourceDataType.Data_16bit_Field:
                  case DataLoggerSourceDataType.Data_24bit_Top16Only:
                  case DataLoggerSourceDataType.Data_32bit_Top16Only:
                  default:
                    cyclecount += 2;
                    break;
                }
              }
            }
          }
          node = node.Next;
        }

        if (cyclecount > 0)
        {
          // One marker byte plus the payload, rounded up to an even length with a trailing padding
          // byte. A 16-bit and an 8-bit channel give 3+1 = 4 bytes with no pad; a 16-bit channel
          // alone gives 2+1 = 3, padded to 4.
          datalen = cyclecount + 1;
          fieldbyte = false;
          if ((datalen % 2) == 1)
          {
            datalen += 1;
            fieldbyte = true;
          }

          // A frame that would reach endoffset, or a 0xFF byte in marker position, ends parsing
          // without an error.
          if ((c + datalen >= endoffset) || (data[c] == 0xFF))
          {
            break;
          }

          paddingfound = false;
          // Markers alternate by frame count: even frames use 0x5A and odd frames 0xA5.
          if ((cycle % 2 == 0))
          {
            if (data[c] != Type2DataLogger.EvenFrameMarker)
            {
              paddingfound = true;
            }
          }
          else if (data[c] != Type2DataLogger.OddFrameMarker)
          {
            paddingfound = true;
          }

          newframe = new DataLoggerFrame();
          newframe.Events = new LinkedList<DataLoggerEvent>();
          Frames.AddLast(newframe);
          newframe.TimeStamp = eventtick;
          // Unlike control frames, this address is taken before c advances, so it points at the
          // frame's marker byte.
          newframe.Address = ((UInt32)SectorAddress << 16) //Segment base in memory
                           + c - startoffset //+ byte offset within sector data stream
                           + (UInt32)Type2DataLogger.DataStreamOffset; //+ offset to start of data stream

		  // The frame is already in Frames, so the FrameStartError event stays with it and parsing
		  // stops with a false result.
		  if (paddingfound)
		  {
			newevent = new DataLoggerEvent();
            newevent.Type = DataLoggerEventType.FrameStartError;
            newevent.Data = data[c];
            newframe.Events.AddLast(newevent);
            result = false;
            break;
		  }

          // Payload starts after the marker, and values are read in the same channel order and due
          // test as the sizing loop, so their widths add up to cyclecount.
          j = 1;
          node = Channels.First;
          while (node != null)
          {
            channelrecord = node.Value as Type2ChannelRecord;
            if (channelrecord.SourceType != DataLoggerSourceDataType.None)
            {
              if (channelrecord.IntervalCode < 29)
              {
                if ((tick % tickintervaltable[channelrecord.IntervalCode] == 0) || (cycle == 0))
                {
                  newevent = new DataLoggerEvent();
                  newframe.Events.AddLast(newevent);
                  newevent.Type = DataLoggerEventType.ChannelData;
                  newevent.ChannelRecord = channelrecord;
                  switch (channelrecord.SourceType)
                  {
                    case DataLoggerSourceDataType.Data_8bit:
                    case DataLoggerSourceDataType.Data_8bit_Field:
                      newevent.Data = data[c + j];
                      j += 1;
                      break;
                    case DataLoggerSourceDataType.Data_16bit:
                    case DataLoggerSourceDataType.Data_16bit_Field:
                      newevent.Data = (uint)(data[c + j] + (data[c + j + 1] << 8));
                      j += 2;
                      break;
                    case DataLoggerSourceDataType.Data_24bit_Top16Only:
                      // Top16Only values place their two bytes in the upper bits: bytes 0x34, 0x12
                      // give 0x123400 for 24-bit and 0x12340000 for 32-bit.
                      newevent.Data = (uint)((data[c + j] << 8) + (data[c + j + 1] << 16));
                      j += 2;
                      break;
                    case DataLoggerSourceDataType.Data_32bit_Top16Only:
                      newevent.Data = (uint)((data[c + j] << 16) + (data[c + j + 1] << 24));
                      j += 2;
                      break;
                    case DataLoggerSourceDataType.Data_24bit:
                      newevent.Data = (uint)(data[c + j] + (data[c + j + 1] << 8) + (data[c + j + 2] << 16));
                      j += 3;
                      break;
                    case DataLoggerSourceDataType.Data_32bit:
                      newevent.Data = (uint)(data[c + j] + (data[c + j + 1] << 8) + (data[c + j + 2] << 16) + (data[c + j + 3] << 24));
                      j += 4;
                      break;
                  }
                }
              }
            }
            node = node.Next;
          }
          // When the length was padded, the byte after the payload must be the padding marker.
          if (fieldbyte)
          {
            if (data[c + j] != Type2DataLogger.PaddingFrameMarker)
            {
              newevent = new DataLoggerEvent();
              newevent.Type = DataLoggerEventType.FrameEndError;
              newevent.Data = data[c + j];
              newframe.Events.AddLast(newevent);
              result = false;
              break;
            }
          }
          c += datalen;
          cycle += 1;
        }
        // The tick advances even when no channel was due and c stays put; with every interval at
        // least 1 tick, some channel falls due again and parsing moves on.
        tick += 1;
        eventtick += timebase;
      }

      return result;
    }

    /// <summary>
    /// Replaces Frames and decodes this sector's 65024-byte stream from the raw image, starting at
    /// SectorSize times the sector address plus 512.
    /// </summary>
    public override bool LoadDataOnlyFromRawData()
    {
      if (this.Parent == null)
      {
        return false;
      }

      if (this.Parent.RawDataFile == null)
      {
        return false;
      }

      if (this.Parent.RawDataFile.Data == null)
      {
        return false;
      }

      this.Frames = new System.Collections.Generic.LinkedList<DataLoggerFrame>();

      bool result;
      int rawdataoffset = Type2DataLogger.SectorSize * this.SectorAddress;

      result = this.ReadData(this.Parent, this.Parent.RawDataFile.Data,
        (uint)(rawdataoffset + Type2DataLogger.DataStreamOffset), 
        (uint)(rawdataoffset + Type2DataLogger.DataStreamOffset + Type2DataLogger.SectorDataSize - 1)
        );
      return result;
    }

    /// <summary>
    /// Clears the sector, then reads the header at the sector base and both tables at their header
    /// offsets, and finally syncs with the template. Each result is ANDed, so every step runs even
    /// after one fails.
    /// </summary>
    public override bool LoadHeaderFromRawData(ushort sectoraddress, EldaRix.EC3.Ec3Document template)
    {
      bool result = true;
      if (this.Parent == null)
      {
        return false;
      }

      if (template == null)
      {
        return false;
      }

      if (this.Parent.RawDataFile == null)
      {
        return false;
      }

      if (this.Parent.RawDataFile.Data == null)
      {
        return false;
      }

      this.Clear();
      this.SectorAddress = sectoraddress;

      int rawdataoffset = Type2DataLogger.SectorSize * this.SectorAddress;
      result &= this.ReadHeader(this.Parent.RawDataFile.Data, rawdataoffset);
      result &= this.ReadChannelSetups(this.Parent.MaximumChannels, this.Parent.RawDataFile.Data, rawdataoffset + Type2DataLogger.ChannelTableOffset);
      result &= this.ReadConditionSetups(this.Parent.MaximumConditions, this.Parent.RawDataFile.Data, rawdataoffset + Type2DataLogger.ConditionTableOffset);

      result &= this.SynchronizeWithTemplate(template);
      return result;
    }

    #endregion
  }
}
