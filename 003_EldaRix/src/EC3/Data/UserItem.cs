using System;

using EldaRix.Data;
using EldaRix.IO;

namespace EldaRix.EC3.Data
{
    /// <summary>
    /// Holds the value of one template user item: the data block and address range of its main
    /// data item, with the item's scaling and state map attached, so a raw value set from a
    /// logger or an ECU can be read back as a number or as presented text.
    /// </summary>
    public class UserItem
    {
        /// <summary>
        /// The template definition this value belongs to.
        /// </summary>
        public Ec3UserItem Definition { get; protected set; }

        /// <summary>
        /// Address range of the main data item.
        /// </summary>
        public AddressRange MainAddress { get; protected set; }

        /// <summary>
        /// Data of the main data item, shaped by its definition and filled with 0xFF until the
        /// first write.
        /// </summary>
        public Blob MainData { get; protected set; }

        /// <summary>
        /// Set when the item shows only some bits of its data item.
        /// </summary>
        protected Ec3Bitfield m_bitfield;

        public UserItem(Ec3UserItem definition)
        {
            if (definition == null)
            {
                throw new Exception("UserItem() - with null definition.");
            }
            if (definition.DataItem == null)
            {
                throw new Exception("UserItem() - definition has no data item.");
            }

            Definition = definition;
            MainAddress = definition.DataItem.GetAddressRange(false);
            MainData = definition.DataItem.GetBlob();

            if ((MainAddress == null) || (MainData == null))
            {
                throw new Exception("UserItem() - failed to create address and/or data for this item.");
            }

            if (definition.Source.SourceType == Ec3BindingType.Bitfield)
            {
                m_bitfield = definition.Source.SourceBitfield;
            }

            if (definition.OutputAxis != null)
            {
                if (definition.OutputAxis.IsScalingDefined)
                {
                    MainData.Scaling = new Scale(definition.OutputAxis.Scaling);
                }
                MainData.StateMap = definition.OutputAxis.StateMap;
            }
        }

        public string Key { get { return Definition.Key; } }

        public string Title { get { return Definition.Identity.Title; } }

        public bool HasScaling { get { return MainData.Scaling != null; } }

        public bool IsTextBased { get { return Definition.IsTextBased; } }

        /// <summary>
        /// True until data has been written to the item.
        /// </summary>
        public bool IsVirgin { get { return MainData.Virgin; } }

        public uint NumberBytes { get { return MainData.NumberBytes; } }

        public byte BytesPerCell { get { return MainData.BytesPerCell; } }

        /// <summary>
        /// Symbol of the unit the template scales the item into, or null without scaling.
        /// </summary>
        public string DefiningUnitSymbol { get { return Definition.DefaultUnitSymbol; } }

        /// <summary>
        /// The unsigned value of the first cell. Setting it stores the value and ends the virgin
        /// state; bits above the cell width are dropped.
        /// </summary>
        public ulong RawDecimalValue
        {
            get
            {
                return MainData.GetRawCellData();
            }
            set
            {
                bool altered;
                MainData.SetRawCellData(value, out altered);
            }
        }

        /// <summary>
        /// The value of the first cell with its sign, or the bits of a bitfield item moved down to
        /// bit 0.
        /// </summary>
        public long DecimalValue
        {
            get
            {
                if (m_bitfield == null)
                {
                    return MainData.GetCellData();
                }
                return (long)((MainData.GetRawCellData() & m_bitfield.Mask) >> m_bitfield.StartBit);
            }
        }

        /// <summary>
        /// The value as the template presents it: scaled, or as state text, else in the item's
        /// number format. An unwritten item shows "-".
        /// </summary>
        public string Text
        {
            get
            {
                DataStringFormat format = DataStringFormat.Decimal;
                if (Definition.OutputAxis != null && Definition.OutputAxis.DefaultDataFormat != Ec3DataFormat.Auto)
                {
                    format = Blob.DataStringFormatFromEc3DataFormat(Definition.OutputAxis.DefaultDataFormat);
                }

                if (m_bitfield == null)
                {
                    return MainData.GetString(0, 0, 0, format);
                }

                // A bitfield is shown from its own bits through the item's scaling or state map.
                Blob bits = new Blob();
                bits.Create(8, false);
                bits.Scaling = MainData.Scaling;
                bits.StateMap = MainData.StateMap;
                if (!MainData.Virgin)
                {
                    bool altered;
                    bits.SetRawCellData((ulong)DecimalValue, out altered);
                }
                return bits.GetString(0, 0, 0, format);
            }
        }

        /// <summary>
        /// Clears raw cell n to 0.
        /// </summary>
        public void SetRawCell(int n)
        {
            SetRawCell(n, 0);
        }

        public void SetRawCell(int n, byte value)
        {
            bool altered;
            MainData.SetRawCellData((uint)n, value, out altered);
        }
    }
}
