/*
 * Defines the binary form of single recorded events. Each event starts with a 16-bit key that
 * packs a 6-bit event type above a 10-bit index into the event definitions. A payload follows
 * whose layout depends on the subclass: nothing, a fixed-width integer or float, or a
 * zero-terminated string. Writing goes through Serialize, where each subclass writes the key
 * through the base and then appends its payload. Reading is split in two: the static
 * DeserializeKey reads the key so the caller can pick the matching subclass, and DeserializeData
 * on that instance reads only the payload. TotalStoredSize reports the byte count of this layout,
 * and IsDataEqual compares payloads.
 */
using System;
using System.IO;

namespace EldaRix.Logging
{
    public abstract class RecordedEvent
    {
        public RecordedEventType EventType { get; protected set; }
        public ushort EventIndex { get; protected set; }
        /// <summary>
        /// Two bytes for the packed key; each subclass adds its payload size to this.
        /// </summary>
        public virtual int TotalStoredSize { get { return sizeof(ushort); } }

        public RecordedEvent(RecordedEventType type, ushort index)
        {
            if (index >= 1024)
                throw new Exception("RecordedEvent() - Index can only be 10 bits.");

            EventType = type;
            EventIndex = index;
        }

        public virtual bool Serialize(BinaryWriter bw)
        {
            if (bw == null)
                return false;

            // First 6 bits are the type.
            // Remaining 10 bits are the index to the event specific definition.

            ushort typeandindex = (ushort)(((int)EventType)<<10);
            // The type is shifted into the top 6 bits and the index masked into the low 10. Type
            // values above 63 lose their upper bits in the ushort cast. For example, type value 3
            // with index 5 gives (3 << 10) | 5 = 3077.
            typeandindex |= (ushort)(EventIndex & 1023);
            bw.Write(typeandindex);
            return true;
        }

        /// <summary>
        /// Reads only the payload; the key must already have been consumed with DeserializeKey.
        /// </summary>
        public abstract bool DeserializeData(BinaryReader br);

        /// <summary>
        /// Reverses the packing, so 3077 gives type 3 and index 5. Running out of stream throws
        /// inside ReadUInt16; this is caught and reported as false, with type None and index 0.
        /// </summary>
        public static bool DeserializeKey(BinaryReader br, out RecordedEventType type, out ushort index)
        {
            type = RecordedEventType.None;
            index = 0;
            if (br == null)
                return false;

            try
            {
                ushort typeandindex = br.ReadUInt16();
                type = (RecordedEventType)(typeandindex >> 10);
                index = (ushort)(typeandindex & 1023);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares payloads only; type and index are not compared.
        /// </summary>
        public abstract bool IsDataEqual(RecordedEvent other);
    }

    //#################################################################################################

    public class RecordedEndOfFrameEvent : RecordedEvent
    {
        /// <summary>
        /// The index slot carries a length check rather than a definition index. The frame sets it
        /// to its event count masked to 10 bits, and the base constructor still rejects 1024 or
        /// more.
        /// </summary>
        public RecordedEndOfFrameEvent(ushort lengthcheck) : base(RecordedEventType.EndOfFrame, lengthcheck) { }

        /// <summary>
        /// There is no payload, so reading succeeds without touching the stream. IsDataEqual
        /// accepts any non-null event.
        /// </summary>
        public override bool DeserializeData(BinaryReader br) { return true; }
        public override bool IsDataEqual(RecordedEvent other)
        {
            if (other == null)
                return false;

            return true;
        }

    }

    public class RecordedNullEvent : RecordedEvent
    {
        public RecordedNullEvent(RecordedEventType type, ushort index) : base(type, index) { }

        /// <summary>
        /// Only the 2-byte key is stored. Any non-null other event counts as equal, whatever its
        /// class.
        /// </summary>
        public override bool DeserializeData(BinaryReader br) { return true; }
        public override bool IsDataEqual(RecordedEvent other)
        {
            if (other == null)
                return false;

            return true;
        }
    }

    //#################################################################################################

    public abstract class RecordedIntegerEvent : RecordedEvent
    {
        public RecordedIntegerEvent(RecordedEventType type, ushort index) : base(type, index) { }

        /// <summary>
        /// Every width is exposed as a long. Each subclass truncates on set to its own unsigned
        /// storage type.
        /// </summary>
        public abstract long Data { get; set; }
    }

    public class Recorded8bitEvent : RecordedIntegerEvent
    {
        #region Properties

        protected byte m_data;
        /// <summary>
        /// Keeps only the low 8 bits, so 300 becomes 44 and -1 becomes 255; reads give 0 to 255.
        /// </summary>
        public override long Data { get { return m_data; } set { m_data = (byte)value; } }
        /// <summary>
        /// 2-byte key plus 1 byte gives 3.
        /// </summary>
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(byte); } }

        #endregion

        #region Construction

        public Recorded8bitEvent(RecordedEventType type, ushort index, long data) : base(type, index) { m_data = (byte)data; }

        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        /// <summary>
        /// Reads one byte after the key. Running out of stream is caught and returned as false.
        /// </summary>
        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadByte();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only another Recorded8bitEvent can be equal; an event of another width with the same
        /// value is not.
        /// </summary>
        public override bool IsDataEqual(RecordedEvent other)
        {
            Recorded8bitEvent o = other as Recorded8bitEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    public class Recorded16bitEvent : RecordedIntegerEvent
    {
        #region Properties

        protected ushort m_data;
        /// <summary>
        /// Keeps the low 16 bits, so 70000 becomes 4464; reads give 0 to 65535.
        /// </summary>
        public override long Data { get { return m_data; } set { m_data = (ushort)value; } }
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(ushort); } }

        #endregion

        #region Construction

        public Recorded16bitEvent(RecordedEventType type, ushort index, long data) : base(type, index) { m_data = (ushort)data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadUInt16();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            Recorded16bitEvent o = other as Recorded16bitEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    public class Recorded32bitEvent : RecordedIntegerEvent
    {
        #region Properties

        protected uint m_data;
        /// <summary>
        /// Stored as uint, so setting -1 reads back as 4294967295, not -1.
        /// </summary>
        public override long Data { get { return m_data; } set { m_data = (uint)value; } }
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(uint); } }
        #endregion

        #region Construction

        public Recorded32bitEvent(RecordedEventType type, ushort index, long data) : base(type, index) { m_data = (uint)data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadUInt32();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            Recorded32bitEvent o = other as Recorded32bitEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    public class Recorded64bitEvent : RecordedIntegerEvent
    {
        #region Properties

        protected ulong m_data;
        /// <summary>
        /// The ulong holds all 64 bits and the cast back to long restores them. Unlike the narrower
        /// widths, negatives round-trip: -1 reads back as -1.
        /// </summary>
        public override long Data { get { return (long)m_data; } set { m_data = (ulong)value; } }
        /// <summary>
        /// 2 + 8 gives 10.
        /// </summary>
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(ulong); } }
        #endregion

        #region Construction

        public Recorded64bitEvent(RecordedEventType type, ushort index, long data) : base(type, index) { m_data = (ulong)data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadUInt64();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            Recorded64bitEvent o = other as Recorded64bitEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    //#################################################################################################

    public abstract class RecordedFloatEvent : RecordedEvent
    {
        public RecordedFloatEvent(RecordedEventType type, ushort index) : base(type, index) { }

        /// <summary>
        /// Read-only; the value comes from the constructor or from DeserializeData.
        /// </summary>
        public abstract double Data { get; }
    }

    public class RecordedSingleFloatEvent : RecordedFloatEvent
    {
        #region Properties

        protected float m_data;
        public override double Data { get { return m_data; } }
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(float); } }

        #endregion

        #region Construction

        /// <summary>
        /// Narrowed to float on construction. So 0.1 reads back as the nearest float widened to
        /// double, which compares unequal to 0.1.
        /// </summary>
        public RecordedSingleFloatEvent(RecordedEventType type, ushort index, double data) : base(type, index) { m_data = (float)data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadSingle();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            RecordedSingleFloatEvent o = other as RecordedSingleFloatEvent;
            if (o == null)
                return false;

            // An exact comparison with no tolerance.
            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    public class RecordedDoubleFloatEvent : RecordedFloatEvent
    {
        #region Properties

        protected double m_data;
        public override double Data { get { return m_data; } }
        public override int TotalStoredSize { get { return base.TotalStoredSize + sizeof(double); } }

        #endregion

        #region Construction

        public RecordedDoubleFloatEvent(RecordedEventType type, ushort index, double data) : base(type, index) { m_data = data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            bw.Write(m_data);
            return true;
        }

        public override bool DeserializeData(BinaryReader br)
        {
            if (br == null)
                return false;

            try
            {
                m_data = br.ReadDouble();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            RecordedDoubleFloatEvent o = other as RecordedDoubleFloatEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    //#################################################################################################

    public abstract class RecordedStringEvent : RecordedEvent
    {
        public RecordedStringEvent(RecordedEventType type, ushort index) : base(type, index) { }

        public abstract string Data { get; }
    }

    public class RecordedAsciiStringEvent : RecordedStringEvent
    {
        #region Properties

        protected string m_data;
        public override string Data { get { return m_data; } }
        /// <summary>
        /// A three-character string counts 2 + 3 + 1 = 6.
        /// </summary>
        public override int TotalStoredSize { get { return base.TotalStoredSize + m_data.Length + 1; } }	// +1 so we can store the trailing null.

        #endregion

        #region Construction

        public RecordedAsciiStringEvent(RecordedEventType type, ushort index, string data) : base(type, index) { m_data = data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            // The bytes from StringUtility are followed by one zero byte, which DeserializeData
            // uses as the terminator.
            var str = StringUtility.StringToByteArray(m_data);
            bw.Write(str);
            bw.Write((byte)0);
            return true;
        }

        /// <summary>
        /// Reads bytes up to, but not including, the zero terminator and turns each byte into the
        /// char with the same code. Data starts as null and is only appended to, so a first byte of
        /// zero leaves it null rather than empty. A stream that ends before the terminator returns
        /// false.
        /// </summary>
        public override bool DeserializeData(BinaryReader br)
        {
            m_data = null;
            if (br == null)
                return false;

            try
            {
                byte b;
                do
                {
                    b = br.ReadByte();
                    if (b != 0)
                        m_data += (char)b;
                } while (b != 0);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            RecordedAsciiStringEvent o = other as RecordedAsciiStringEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }

    public class RecordedUnicodeStringEvent : RecordedStringEvent
    {
        #region Properties

        protected string m_data;
        public override string Data { get { return m_data; } }
        /// <summary>
        /// A three-character string counts 2 + 3 * 2 + 2 = 10.
        /// </summary>
        public override int TotalStoredSize { get { return base.TotalStoredSize + (m_data.Length * sizeof(char)) + 2; } }	// Stored as 8+8 bits (leaves less chances for byte alignment confusion when using a file editor).

        #endregion

        #region Construction

        public RecordedUnicodeStringEvent(RecordedEventType type, ushort index, string data) : base(type, index) { m_data = data; }
        #endregion

        #region Operations

        public override bool Serialize(BinaryWriter bw)
        {
            if (!base.Serialize(bw))
                return false;

            // The characters go through BinaryWriter's char writing, then a '\0' char marks the
            // end for DeserializeData.
            var uni = m_data.ToCharArray();
            bw.Write(uni);
            bw.Write('\0');
            return true;
        }

        /// <summary>
        /// Mirrors the ASCII reader using ReadChar, which decodes with the reader's encoding. As
        /// there, an immediate terminator leaves Data null.
        /// </summary>
        public override bool DeserializeData(BinaryReader br)
        {
            m_data = null;
            if (br == null)
                return false;

            try
            {
                char uni;
                do
                {
                    uni = br.ReadChar();
                    if (uni != 0)
                        m_data += uni;
                } while (uni != 0);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool IsDataEqual(RecordedEvent other)
        {
            RecordedUnicodeStringEvent o = other as RecordedUnicodeStringEvent;
            if (o == null)
                return false;

            if (o.Data != this.Data)
                return false;

            return true;
        }

        #endregion
    }
}
