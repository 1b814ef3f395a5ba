/*
 * Packs and unpacks one onboard-logger channel record in four bytes. Byte 0 holds the source-type
 * code plus address bits 16–21, bytes 1 and 2 hold the low and middle address bytes, and byte 3
 * holds the interval code. A first byte of 0xFF marks an empty slot: Write produces it for source
 * type None, and Read reports it as false.
 */
namespace EldaRix.Logging.Onboard
{
    public class Type2ChannelRecord : DataLoggerChannelRecord
    {
        public Type2ChannelRecord()
            : base()
        {
        }

        public override byte RecordLength
        {
            get
            {
                return (byte)Type2DataLogger.ChannelRecordLength;
            }
        }

        public override bool Read(byte[] data, int offset)
        {
            Clear();

            if (data == null)
            {
                return false;
            }

            if (data[offset] == 0xFF)
            {
                return false;
            }

            SourceType = decodeSourceType(data[offset]);

            // Only the low 6 bits of byte 0 belong to the address, so bytes 0x05, 0x34, 0x12 with
            // no source bits give 0x051234.
            AbsoluteAddress = ((uint)(data[offset] & 0x3F) << 16) + data[offset + 1] + ((uint)data[offset + 2] << 8);

            IntervalCode = data[offset + 3];

            return true;
        }

        public override void Write(byte[] data, int offset)
        {
            if (data == null)
            {
                return;
            }

            if (SourceType != DataLoggerSourceDataType.None)
            {
                byte sourcecode = encodeSourceType(SourceType);
                data[offset] = (byte)(sourcecode + (byte)((AbsoluteAddress & 0x3F0000) >> 16));
                data[offset + 1] = (byte)(AbsoluteAddress & 0xFF);
                data[offset + 2] = (byte)((AbsoluteAddress & 0xFF00) >> 8);
                data[offset + 3] = (byte)IntervalCode;
            }
            else
            {
                data[offset] = data[offset + 1] = data[offset + 2] = data[offset + 3] = 0xFF;
            }
        }
    }
}
