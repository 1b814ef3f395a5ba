/*
 * Stores a boolean payload on a recorded event, extending the base event's serialized form by one
 * byte.
 */
using System;

namespace EldaRix.Logging
{
    public class RecordedBoolEvent : RecordedEvent
    {
        protected bool m_data;
        public bool Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// BinaryWriter writes a bool as one byte, hence the single extra byte.
        /// </summary>
        public override int TotalStoredSize
        {
            get
            {
                return base.TotalStoredSize + 1;
            }
        }

        public RecordedBoolEvent(RecordedEventType type, UInt16 index, bool data) :
            base(type, index)
        {
            m_data = data;
        }

        public override bool Serialize(System.IO.BinaryWriter bw)
        {
            if (!base.Serialize(bw)) return false;
            bw.Write(m_data);
            return true;
        }

        /// <summary>
        /// Reads only the payload that Serialize appends after the base data. A read failure, such
        /// as the end of the stream, returns false.
        /// </summary>
        public override bool DeserializeData(System.IO.BinaryReader br)
        {
            if (br == null) return false;
            try
            {
                m_data = br.ReadBoolean();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares payloads only. Any event that is not a RecordedBoolEvent, or null, is unequal.
        /// </summary>
        public override bool IsDataEqual(RecordedEvent other)
        {
            RecordedBoolEvent boolevent = other as RecordedBoolEvent;
            if (boolevent == null) return false;

            if (boolevent.Data != this.Data) return false;

            return true;
        }
    }
}
