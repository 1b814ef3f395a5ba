using System;

using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
    /// <summary>
    /// Raw value of one cell before unit conversion, with its binary format and bit width.
    /// </summary>
    public class ECURawDataCell
    {
        public enum DataFormat
        {
            None,
            Integer,
            Boolean,
            Real,
            String,
        };

        /// <summary>
        /// Gets the binary data format
        /// </summary>
        public DataFormat Format { get; protected set; }


        /// <summary>
        /// Gets the width in bits of the raw data
        /// </summary>
        public int BitWidth { get; protected set; }

        /// <summary>
        /// Gets the raw integer data of the cell
        /// </summary>
        public long Integer { get; protected set; }

        /// <summary>
        /// Gets the raw boolean data of the cell
        /// </summary>
        public bool Boolean { get; protected set; }

        /// <summary>
        /// Gets the raw real data of the cell
        /// </summary>
        public double Real { get; protected set; }

        /// <summary>
        /// Gets the string data of the cell
        /// </summary>
        public string Text { get; set; }

        public Ec3StateMapping State { get; set; }

        /// <summary>
        /// Identifies true for boolean or integer data
        /// </summary>
        public bool IsIntegerType
        {
            get
            {
                // Boolean counts as an integer type because it is stored with a bit width of 1 and
                // mirrored as 0 or 1.
                if (  Format == DataFormat.Integer
                   || Format == DataFormat.Boolean)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the raw value as a real number (if no magic ops)
        /// </summary>
        public double AsDouble
        {
            get
            {
                switch (Format)
                {
                    case DataFormat.Real:
                        return Real;
                    case DataFormat.Boolean:
                        if (Boolean)
                            return 1.0;
                        return 0.0;
                    case DataFormat.Integer:
                        return Integer;
                    default:
                        // None and String formats have no numeric reading; the AsDouble, AsInteger
                        // and AsBoolean getters all throw for them.
                        throw new Exception("ECURawDataCell() - cannot return cells of this type as doubles.");
                }
            }
        }

        /// <summary>
        /// Returns the raw value as an integer (if no magic ops)
        /// </summary>
        public long AsInteger
        {
            get
            {
                switch (Format)
                {
                    case DataFormat.Real:
                       // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                       return (long)Real;
                   case DataFormat.Integer:
                       return Integer;
                   case DataFormat.Boolean:
                       return (Boolean) ? 1 : 0;
                   default:
                       throw new Exception("ECURawDataCell() - cannot return cells of this type as integer.");
                }
            }
        }

        /// <summary>
        /// Returns the raw value as a boolean (if no magic ops)
        /// </summary>
        public bool AsBoolean
        {
            get
            {
                switch (Format)
                {
                    case DataFormat.Boolean:
                        return Boolean;
                   case DataFormat.Integer:
                        if (Integer != 0)
                            return true;
                        return false;
                   case DataFormat.Real:
                        // Any non-zero real, including 0.001, reads as true.
                        if (Real != 0.0)
                            return true;
                        return false;
                    default:
                        throw new Exception("ECURawDataCell() - cannot return cells of this type as boolean.");
                }
            }
        }


        /// <summary>
        /// Empty cell: Format None, so ContainsData reports false.
        /// </summary>
        public ECURawDataCell()
        {
            Format = DataFormat.None;
            BitWidth = 0;
        }

        public ECURawDataCell(long data, int nbits)
        {
            // Integer data must span 2 to 64 bits; a 1-bit value has to use the boolean
            // constructor.
            if (nbits < 2 || nbits > 64)
                throw new Exception("ECURawDataCell() - Invalid number of bits for integer data.");
            Format = DataFormat.Integer;
            BitWidth = nbits;
            Integer = data;
            // The integer, real and boolean fields are all filled here so each one mirrors the
            // value whatever Format says.
            Real = data;
            Boolean = (data != 0);
        }

        public ECURawDataCell(bool data)
        {
            Format = DataFormat.Boolean;
            BitWidth = 1;
            Boolean = data;
            Integer = (data) ? 1 : 0;
            Real = (data) ? 1.0 : 0.0;
        }

        public ECURawDataCell(double data)
        {
            Format = DataFormat.Real;
            BitWidth = 64;
            Real = data;
            // Truncates like AsInteger, so 3.7 is stored as 3; BitWidth is fixed at 64 for the
            // double.
            Integer = (long)data;
            Boolean = (data != 0.0);
        }

        public ECURawDataCell(string text)
        {
            Format = DataFormat.String;
            BitWidth = 0;
            Text = text;
        }

        /// <summary>
        /// True only for a non-null cell holding numeric or boolean data; text cells count as
        /// holding no data.
        /// </summary>
        public static bool ContainsData(ECURawDataCell raw)
        {
            if (raw == null)
                return false;
            if (raw.Format == DataFormat.None || raw.Format == DataFormat.String)
                return false;
            return true;
        }
    };
}
