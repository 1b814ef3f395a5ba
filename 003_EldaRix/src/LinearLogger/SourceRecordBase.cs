/*
 * Base for logger source records: it holds the owning logger, source type, segment, address and a
 * byte mask, and lets subclasses decode the type and segment from a raw type code.
 */
using System;
using EldaRix.LinearLogger;

namespace EldaRix.LinearLogger
{
    public abstract class SourceRecordBase
    {
        public ILinearLogger Parent { get; protected set; }
        public SourceType Type { get; protected set; }
        public ushort Segment { get; protected set; }
        public ushort Address { get; protected set; }
        public byte Mask { get; set; }

        public SourceRecordBase(ILinearLogger parent, SourceType type, ushort segment, ushort address)
        {
            // A null parent throws, so every record has an owner.
            if (parent == null)
                throw new ArgumentNullException("Must supply parent logger interface.");

            Parent = parent;
            Type = type;
            Segment = segment;
            Address = address;
            Mask = 0xff;
        }

        protected void read(byte typecode, ushort addresscode)
        {
            // The top three bits of typecode give the type; for example, 0b1010_0001 gives type 5.
            Type = (SourceType)((typecode & 0b_1110_0000) >> 5);

            if ((int)Type > 7)
            {
                Type = SourceType.Invalid;
                return;
            }

            // Only the low two bits are kept, so the segment ranges from 0 to 3; 0b1010_0001 gives
            // segment 1.
            Segment = (byte)(typecode & 0b_0000_0011);
        }
    }
}
