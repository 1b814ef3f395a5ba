using System;

using EldaRix.Collections;
using EldaRix.IO;

namespace EldaRix.DeviceDescription.Source
{
    /// <summary>
    /// A data symbol of the target's code, keyed by its label. Each value stays unset (null)
    /// until a map or source file supplies it, so SymbolSourceFile.Merge can fill the gaps from
    /// another file.
    /// </summary>
    public class SourceCodeSymbol : IStringKeyedObject
    {
        protected string m_label;

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        public string Key
        {
            get { return m_label; }
        }

        public string Label
        {
            get { return m_label; }
            set
            {
                string oldkey = m_label;
                m_label = value;
                if (KeyChanged != null)
                    KeyChanged(oldkey);
            }
        }

        public SourceCodeSymbolType Type { get; set; }
        public uint? Address { get; set; }
        public uint? Length { get; set; }
        /// <summary>
        /// Bit number within Parent (bit symbols only).
        /// </summary>
        public byte? Bit { get; set; }
        /// <summary>
        /// Label of the symbol a bit symbol lies in.
        /// </summary>
        public string Parent { get; set; }
        public DataClass? Class { get; set; }
        public ushort? Segment { get; set; }
        public ushort? SerialSegment { get; set; }

        public SourceCodeSymbol()
        {
            Type = SourceCodeSymbolType.Unknown;
        }

        /// <summary>
        /// A symbol is defined once its type and address are known, and for a bit symbol its
        /// bit number too.
        /// </summary>
        public bool IsDefined()
        {
            if (Type == SourceCodeSymbolType.Unknown || !Address.HasValue)
                return false;
            if (Type == SourceCodeSymbolType.Bit && !Bit.HasValue)
                return false;
            return true;
        }
    }
}
