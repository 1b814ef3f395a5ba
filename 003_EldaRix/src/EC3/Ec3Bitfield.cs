/*
 * Describes a contiguous run of bits inside one data item as an inclusive start and end position,
 * and derives a 64-bit mask from them. After XML loading has set the positions, PostRead links the
 * document and fills DecimalMaximum.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.IO;

namespace EldaRix.EC3
{
    [XmlRootAttribute("Ec3Bitfield")]
    public class Ec3Bitfield : Ec3DocumentKeyedElement, IEc3BindingSource
    {
        [XmlIgnore]
        public readonly Ec3DataItem DataItem;
        [XmlAttribute("start")]
        public int StartBit;
        [XmlAttribute("end")]
        public int EndBit;
        /// <summary>
        /// The mask is built by the constructor and rebuilt in PostRead.
        /// </summary>
        protected ulong m_calculatedmask;
        protected long m_decimalmax;
        [XmlIgnore]
        public int NumberBits { get => EndBit - StartBit + 1; }
        [XmlIgnore]
        public bool IsSingleBit { get { if (NumberBits == 1) return true; return false; } }
        [XmlIgnore]
        public ulong Mask { get => m_calculatedmask; }
        [XmlIgnore]
        public long DecimalMaximum => m_decimalmax;

        /// <summary>
        /// Sets every bit position i with StartBit &lt;= i &lt;= EndBit, so start 2 and end 4 give
        /// 0b11100, which is 0x1C. Positions outside 0..63 add nothing.
        /// </summary>
        protected ulong calculatemask()
        {
            ulong mask = 0;
            ulong bit = 1;
            for (int i = 0; i < 64; i++)
            {                
                if (i>=StartBit && i <= EndBit) mask += bit;                
                bit = bit << 1;
            }
            return mask;
        }

        public Ec3Bitfield()
        {

        }

        public Ec3Bitfield(Ec3Document root, Ec3DataItem dataitem, string key, int startbit, int endbit):base(root,key)
        {
            if (dataitem == null) throw new Exception("Ec3Bitfield() - DataItem cannot be null.");
            if (endbit < startbit) throw new Exception("Ec3Bitfield() - End bit cannot be less than start bit.");
            DataItem = dataitem;
            StartBit = startbit;
            EndBit = endbit;
            m_calculatedmask = calculatemask();
        }

        public override void PostRead(Ec3Document root)
        {
            m_root=root;
            m_calculatedmask = calculatemask();

            // Two raised to the field width, computed in floating point and then cast, so a 4-bit
            // field gives 16.
            m_decimalmax =(long)Math.Pow(2, NumberBits);


        }

        /// <summary>
        /// Matches on bit positions only; the owning data item and the key are not compared.
        /// </summary>
        public bool IsSame(Ec3Bitfield other)
        {
            if (other == null) return false;
            if (StartBit != other.StartBit) return false;
            if (EndBit != other.EndBit) return false;
            return true;
        }

        /// <summary>
        /// These read the owning data item, which only the full constructor assigns, and they use
        /// its display-oriented Width and Height.
        /// </summary>
        public int Width { get => DataItem.Width; }
        public int Height { get => DataItem.Height; }
        public int Depth { get => DataItem.Depth; }
    }
}
