using System;
using System.Linq;
using EldaRix.EC3;
using EldaRix.IO;

namespace EldaRix.Data
{
    /// <summary>
    /// Provides a discrete block of packed data in a pipline for
    /// ECU data elements. A data item is the endpoint of the data
    /// pipe, and packs and unpacks binary data array from EC3 definitions
    /// of a data block. 
    /// </summary>
    public class ECUDataItem : ECUDataProvider
    {
        #region Basic private variables
        /// <summary>
        /// EC3 item definition that defines this datum item. This is not
        /// valid for a multi-item datum object or a datum slice object,
        /// which is represented by a set of item definitions.
        /// </summary>
        public Ec3DataItem Definition { get; protected set; }
        /// <summary>
        /// Describes the address range of this ECU data item. Remember
        /// that more than one item's ranges may overlap.
        /// </summary>
        public AddressRange Address { get; protected set; }

        /// <summary>
        /// The physical binary data that is packed/unpacked by this data
        /// provider.
        /// </summary>
        protected Blob m_data;
        /// <summary>
        /// Unit symbol set through UnitSymbol. It is returned only while no scaling is attached;
        /// once a scale exists, the scale's own symbol wins.
        /// </summary>
        protected string m_overrideunitsymbol;
        /// <summary>
        /// Passed to every GetCell call. It holds the enum default until DataFormat is assigned.
        /// </summary>
        protected DataStringFormat m_dataformat;

        /// <summary>
        /// Requires a non-null template that yields both an address range and a blob, otherwise it
        /// throws. So a constructed item always has Definition, Address and m_data set, and later
        /// members use m_data without null checks.
        /// </summary>
        public ECUDataItem(Ec3DataItem template)
        {
            if (template == null)
            {
                throw new Exception("ECUDataItem() - with null template.");
            }
            Definition = template;
            // false is passed unchanged to GetAddressRange; the returned range may overlap other
            // items' ranges.
            Address = template.GetAddressRange(false);
            m_data = template.GetBlob();

            // Checked after both calls so that one failure message covers either missing piece.
            if ((Address == null) || (m_data == null))
            {
                throw new Exception("ECUDataItem() - failed to create address and/or data for this item.");
            }
        }

        /// <summary>
        /// Sets the scaling or listing (whichever is defined) of the
        /// data in this data item.
        /// </summary>
        /// <param name="scaling">A scale or list definition, or a
        /// null value to break the link and stop using scaling/listing</param>
        public void SetScaling(Ec3Scale scaling)
        {
            // Replaces any previous scale with a new Scale built from the definition, or clears it
            // when the definition is null.
            m_data.Scaling = (scaling == null) ? null : new Scale(scaling);
        }
        /// <summary>
        /// Clears all scaling or listing information, effectively
        /// dropping back to
        /// raw hex data only.
        /// </summary>
        public void ClearScaling()
        {
            // After this, StandardUnit reads None, DecimalPlaces reads 0 and UnitSymbol falls back
            // to the override value.
            m_data.Scaling = null;
        }
        /// <summary>
        /// Gets the scaling/list information in this item.
        /// </summary>
        public Scale Scaling { get { return m_data.Scaling; } }
        #endregion

        #region Public overrides
        /// <summary>
        /// Gets a value from the data block. If scaling is present, the
        /// scaled value will be returned as text, otherwise the raw decimal
        /// value will be returned.
        /// </summary>
        /// <param name="x">0-based column index</param>
        /// <param name="y">0-based row index</param>
        /// <param name="z">0-based sheet index</param>
        public override DataCell this[int x, int y, int z]
        {
            get
            {
                // Indices are cast to uint without a bounds check here. A negative index becomes a
                // large unsigned value, for example -1 becomes 4294967295, and range handling is
                // left to GetCell.
                return m_data.GetCell((uint)x, (uint)y, (uint)z, m_dataformat);
            }
        }
        /// <summary>
        /// Properties - data width in columns.
        /// </summary>
        public override int Width { get { return Definition.Width; } }
        /// <summary>
        /// Properties - data height in rows.
        /// </summary>
        public override int Height { get { return Definition.Height; } }
        /// <summary>
        /// Properties - data depth in sheets.
        /// </summary>
        public override int Depth { get { return Definition.Depth; } }
        /// <summary>
        /// Gets the standard unit of this data, from an aux. scale, or
        /// returns None.
        /// </summary>
        public override UnitDictionary.StandardUnits StandardUnit
        {
            get
            {
                // Without scaling there is no unit source, so None is reported rather than
                // failing.
                if (m_data.Scaling == null)
                {
                    return UnitDictionary.StandardUnits.None;
                }
                else
                {
                    return m_data.Scaling.StandardUnit;
                }
            }
            set
            {
                // With no scaling the assignment is silently dropped and the getter keeps
                // returning None.
                if (m_data.Scaling != null)
                {
                    m_data.Scaling.StandardUnit = value;
                }
            }
        }
        /// <summary>
        /// Gets the scaled unit symbol of this data, from an aux. scale.
        /// </summary>
        public override string UnitSymbol
        {
            get
            {
                if (m_data.Scaling == null)
                {
                    // The override is visible only in this branch. A symbol set while scaling
                    // exists is stored but hidden until the scaling is cleared.
                    return m_overrideunitsymbol;
                }
                else
                {
                    return m_data.Scaling.UnitSymbol;
                }
            }
            set
            {
                m_overrideunitsymbol = value;
            }
        }
        /// <summary>
        /// If this item has text string states (for unpacked bits), this
        /// object holds and maps unpacked bits into text strings.
        /// </summary>
        public Ec3StateMap StateMap { get { return m_data.StateMap; } set { m_data.StateMap = value; } }
        /// <summary>
        /// Stored internally as a DataStringFormat, so each get and set converts through Blob's
        /// mapping functions.
        /// </summary>
        public override Ec3DataFormat DataFormat
        {
            get
            {
                return Blob.Ec3DataFormatFromDataStringFormat(m_dataformat);
            }
            set
            {
                m_dataformat = Blob.DataStringFormatFromEc3DataFormat(value);
            }
        }
        public override int DecimalPlaces
        {
            get
            {
                if (m_data.Scaling == null)
                {
                    return 0;
                }
                else
                {
                    return m_data.Scaling.DecimalPlaces;
                }
            }
            set
            {
                if (m_data.Scaling != null)
                {
                    // A negative value selects the scale's maximum decimal places, for example -1
                    // gives MaximumDecimalPlaces. Any value is ignored when there is no scaling.
                    if (value >= 0)
                    {
                        m_data.Scaling.DecimalPlaces = value;
                    }
                    else
                    {
                        m_data.Scaling.DecimalPlaces = m_data.Scaling.MaximumDecimalPlaces;
                    }
                }
            }
        }
        #endregion
    }
}
