/*
 * Holds a table of fixed-width integer or floating-point cells in one byte array, with each cell
 * stored most significant byte first, and converts between those bytes and signed integers, scaled
 * doubles, text-map titles and formatted strings. Create sizes the array and derives the integer
 * range that clamping writes use; it clears Scaling and StateMap, so those must be assigned after
 * it. Reads go from (x, y, z) through getcellnumber to a cell index and then to getcelldata,
 * getcellfloat or the raw reader. Writes end in setrawcelldata, setcellfloat or direct byte
 * copies, and a successful write clears Virgin. TakeSnapshotOfData copies the bytes so that
 * IsModified and GetCell can later compare current values against them.
 */
using System;

// Generic data storage, operation and conversion code.

namespace EldaRix.Data
{
	using EC3 = EldaRix.EC3;

	public class Blob : RENTEVANObject
	{
		/// <summary>
		/// Total byte length of Data, equal to m_bytespercell times m_numbercells; the copy and
		/// snapshot loops use it as their limit.
		/// </summary>
		protected uint m_numberbytes;
		protected uint m_numbercells;
		protected byte m_bytespercell;
		protected uint m_width;
		protected uint m_height;
		protected uint m_depth;
		protected bool m_signed;
		/// <summary>
		/// Inclusive range of integer values a cell can hold, set by Create; SetCellData clamps
		/// into it, and so does ClosestRepresentableValue after inverse scaling.
		/// </summary>
		protected Int64 m_decimalminimum;
		protected Int64 m_decimalmaximum;
		protected bool m_isfloatingpoint;

		/// <summary>
		/// Cell bytes, stored one cell after another with the most significant byte of each cell
		/// first; null until Create succeeds.
		/// </summary>
		protected byte[] Data;
		/// <summary>
		/// Copy of Data taken by TakeSnapshotOfData, used by IsModified and by GetCell to mark
		/// values that rose or fell.
		/// </summary>
		protected byte[] DataSnapshot;

		/// <summary>
		/// True from Reset and Create until a successful write; while it is true the formatters
		/// show "-" and GetCell returns a cell with no value filled in.
		/// </summary>
		public bool Virgin;
		public DateTime LastWrite;

		/// <summary>
		/// Optional conversion between stored integers and displayed doubles; when null, values are
		/// read and written unscaled.
		/// </summary>
		public Scale Scaling;
		/// <summary>
		/// Optional value-to-title map consulted by the string and cell readers and by
		/// SetTextMappedStringValue.
		/// </summary>
		public EC3.Ec3StateMap StateMap;

		public double ScaleStart;
		public double ScaleEnd;

		protected EC3.Ec3DataFormat CurrentOutputFormat;

		/// <summary>
		/// A table with more than one row swaps its axes, so x runs along m_height and y along
		/// m_width, and y varies fastest in cell order. For width 4 and height 3, TableWidth is 3
		/// and TableHeight is 4, so (x 1, y 2, z 0) is cell 1*4+2 = 6. With height 1 and width 5
		/// the table is a single row of 5, and each x is its own cell.
		/// </summary>
		public uint TableWidth { get { if (m_height > 1) { return (m_height); } else { return (m_width); } } }
		public uint TableHeight { get { if (m_height > 1) { return (m_width); } else { return (m_height); } } }
		public uint TableDepth { get { return (m_depth); } }

		public uint NumberBytes { get { return (m_numberbytes); } }
		public uint NumberCells { get { return (m_numbercells); } }
		public byte BytesPerCell { get { return (m_bytespercell); } }

		public uint Width { get { return (m_width); } }
		public uint Height { get { return (m_height); } }
		public uint Depth { get { return (m_depth); } }
		public bool Signed { get { return (m_signed); } }

		public Int64 DecimalMinimum { get { return (m_decimalminimum); } }
		public Int64 DecimalMaximum { get { return (m_decimalmaximum); } }

		/// <summary>
		/// Empty blob with no data; Create or CreateFloatingPoint must run before any cell can be
		/// read or written.
		/// </summary>
		public Blob()
		{
			Reset();
		}

		/// <summary>
		/// Sizes the blob from an EC3 item definition and takes the float path when the item is
		/// floating point, where only a Float_64 data type gives eight-byte cells. A rejected size
		/// throws instead of returning false. Scaling and StateMap stay null here.
		/// </summary>
		public Blob(EC3.Ec3DataItem definition)
		{
			if (definition == null) { throw (new Exception("Attempt to initialise new Blob object will null definition.")); }

			Reset();
			if (!definition.IsFloatingPoint) { if (!Create(definition.BytesPerCell, (uint)definition.ArrayWidth, (uint)definition.ArrayHeight, (uint)definition.ArrayDepth, definition.IsSigned)) { throw (new Exception("Attempt to initialise base properties of new blob with invalid template definition. EC2/ECF high-level error suspected.")); } }
			else { if (!CreateFloatingPoint((uint)definition.ArrayWidth, (uint)definition.ArrayHeight, (uint)definition.ArrayDepth, definition.DataType == EC3.Ec3DataItemDataType.Float_64 ? true : false)) { throw (new Exception("Attempt to initialise base properites of new blob with invalid template definition (float version). EC2/ECF high-level error suspected.")); } }
		}

		/// <summary>
		/// Clears every size, bound and buffer so the blob holds no cells. It also drops Scaling
		/// and StateMap, which is why Create, which calls this first, leaves them null.
		/// </summary>
		public override void Reset()
		{
			Data = null;
			DataSnapshot = null;
			Virgin = true;
			LastWrite = DateTime.Now;
			m_numberbytes = 0;
			m_numbercells = 0;
			m_bytespercell = 0;
			m_width = 0;
			m_height = 0;
			m_depth = 0;
			m_signed = false;
			m_decimalminimum = 0;
			m_decimalmaximum = 0;
			m_isfloatingpoint = false;
			Scaling = null;
			StateMap = null;
		}

		/// <summary>
		/// These three overloads fill the missing dimensions with 1, so a single value is a 1x1x1
		/// table.
		/// </summary>
		public bool Create(byte bytespercell, bool sign)
		{
			return (Create(bytespercell, 1, 1, 1, sign));
		}

		public bool Create(byte bytespercell, uint width, bool sign)
		{
			return (Create(bytespercell, width, 1, 1, sign));
		}

		public bool Create(byte bytespercell, uint width, uint height, bool sign)
		{
			return (Create(bytespercell, width, height, 1, sign));
		}

		/// <summary>
		/// Allocates the cell bytes and derives the decimal range. It returns false, leaving the
		/// blob reset, when the cell size is outside 1 to 8 bytes or any dimension is zero.
		/// </summary>
		public bool Create(byte bytespercell, uint width, uint height, uint depth, bool sign)
		{
			UInt64 tempui64;

			Reset();

			if ((bytespercell == 0) || (bytespercell > 8) || (width == 0) || (height == 0) || (depth == 0)) { return (false); }

			// Cell count first, then byte count: for 2-byte cells in a 4x3x1 table that is 12
			// cells and 24 bytes.
			m_numbercells = width * height * depth;
			m_numberbytes = bytespercell * m_numbercells;
			m_bytespercell = bytespercell;

			Data = new byte[m_numberbytes];
			// Every byte starts as 255, so an untouched cell reads as all ones until written: 255
			// unsigned, or -1 signed, for a one-byte cell.
			for (UInt32 a = 0; a < m_numberbytes; a++) { Data[a] = 255; }

			m_width = width;
			m_height = height;
			m_depth = depth;
			m_signed = sign;

			if ((bytespercell >= 1) && (bytespercell <= 7))
			{
				// For n bytes, tempui64 becomes 2 to the power 8n. With 2 bytes it is 65536,
				// giving 0..65535 unsigned; the signed form halves it to 32768, giving
				// -32768..32767.
				tempui64 = 1;
				tempui64 <<= (bytespercell * 8);
				if (!sign) { m_decimalminimum = 0; m_decimalmaximum = (Int64)tempui64 - 1; }
				else { m_decimalminimum = ((Int64)(-1) & ((Int64)tempui64 >> 1)); m_decimalminimum *= (-1); m_decimalmaximum = ((Int64)tempui64 >> 1) - 1; }
			}
			else
			{
				// Eight-byte cells cannot use the shift above, because a shift of 64 on a UInt64
				// would wrap, so the Int64 range is used instead: all of it when signed, and its
				// non-negative half when unsigned.
				if (sign) { m_decimalminimum = Int64.MinValue; m_decimalmaximum = Int64.MaxValue; }
				else { m_decimalminimum = 0; m_decimalmaximum = Int64.MaxValue; }
			}

			Virgin = true;

			return (true);
		}

		/// <summary>
		/// Floating cells are created as unsigned 4- or 8-byte integer cells and then flagged. The
		/// integer range from Create still exists, but GetValue and SetValue(double) then go
		/// through getcellfloat and setcellfloat.
		/// </summary>
		public bool CreateFloatingPoint(uint width, uint height, uint depth, bool doubleprecision)
		{
			if (!Create(doubleprecision ? (byte)8 : (byte)4, width, height, depth, false)) { return (false); }
			m_isfloatingpoint = true;
			return (true);
		}

		// CELLDATA getting and setting

		protected uint getcellnumber(uint x, uint y, uint z) { return (((z * TableWidth * TableHeight) + (x * TableHeight)) + y); }
		/// <summary>
		/// Two-dimensional form of the index above, equal to it with z set to 0.
		/// </summary>
		protected uint getcellnumber(uint x, uint y) { return ((x * TableHeight) + y); }

		/// <summary>
		/// Builds the value from the most significant byte down. For a signed 2-byte cell holding
		/// FF FE, accu starts at -1 because the top bit is set, then becomes -256|FF = -1, and then
		/// -256|FE = -2. An out-of-range index or a missing array reads as 0, which cannot be told
		/// apart from a stored zero.
		/// </summary>
		protected Int64 getcelldata(uint n)
		{
			// Decimal value of the data - maintains -ve sign (remember the native cell may not actually
			// be in 2's complement!).

			if ((Data == null) || (n >= m_numbercells)) { return (0); }

			byte a = 0;
			uint cell = m_bytespercell * n;
			Int64 accu = 0;

			if ((m_signed) && ((Data[cell] & 0x80) == 0x80)) { accu = -1; }

			for (a = 0; a < m_bytespercell; a++)
			{
				accu <<= 8;
				accu |= Data[cell + a];
			}

			return (accu);
		}

		/// <summary>
		/// Same decoding as getcelldata, but over the snapshot bytes; it returns 0 when no snapshot
		/// has been taken.
		/// </summary>
		protected Int64 getsnapshotcelldata(uint n)
		{
			// Decimal value of the data - maintains -ve sign (remember the native cell may not actually
			// be in 2's complement!).

			if ((DataSnapshot == null) || (n >= m_numbercells)) { return (0); }

			byte a = 0;
			uint cell = m_bytespercell * n;
			Int64 accu = 0;

			if ((m_signed) && ((DataSnapshot[cell] & 0x80) == 0x80)) { accu = -1; }

			for (a = 0; a < m_bytespercell; a++)
			{
				accu <<= 8;
				accu |= DataSnapshot[cell + a];
			}

			return (accu);
		}

		/// <summary>
		/// Reads the cell's bytes as an unsigned value with no sign extension, so a 1-byte cell
		/// holding FE returns 254 whatever m_signed says.
		/// </summary>
		protected UInt64 getrawcelldata(uint n)
		{
			// Decimal value of the data - regardless of sign.

			if ((Data == null) || (n >= m_numbercells)) { return (0); }

			byte a = 0;
			uint cell = m_bytespercell * n;
			UInt64 accu = 0;

			for (a = 0; a < m_bytespercell; a++)
			{
				accu <<= 8;
				accu |= Data[cell + a];
			}

			return (accu);
		}

		/// <summary>
		/// Passes the cell's bytes to ByteFloatConverter with the same flag that setcellfloat
		/// writes with, so a value written there reads back here. Cells that are not 4 or 8 bytes
		/// wide read as 0.
		/// </summary>
		protected double getcellfloat(uint n)
		{
			// Assumes floating point, single (4 bytes) or double (8 bytes) precision.

			if ((Data == null) || (n >= m_numbercells) || ((m_bytespercell != 4) && (m_bytespercell != 8))) { return (0); }

			uint cell = m_bytespercell * n;
			double d;
			if (m_bytespercell == 4) { d = ByteFloatConverter.BytesToFloat(Data, (Int32)cell, true); }
			else { d = ByteFloatConverter.BytesToDouble(Data, (Int32)cell, true); }

			return (d);
		}

		protected double getsnapshotcellfloat(uint n)
		{
			// Assumes floating point, single (4 bytes) or double (8 bytes) precision.

			if ((DataSnapshot == null) || (n >= m_numbercells) || ((m_bytespercell != 4) && (m_bytespercell != 8))) { return (0); }

			uint cell = m_bytespercell * n;
			double d;
			if (m_bytespercell == 4) { d = ByteFloatConverter.BytesToFloat(DataSnapshot, (Int32)cell, true); }
			else { d = ByteFloatConverter.BytesToDouble(DataSnapshot, (Int32)cell, true); }

			return (d);
		}

		/// <summary>
		/// Writes the low m_bytespercell bytes of val, putting the least significant byte in the
		/// cell's last byte, and drops the rest. For a 2-byte cell, 0x1234 stores 12 34, and
		/// 0x51234 stores the same. A negative Int64 cast to this type keeps its two's-complement
		/// low bytes, so -2 stores FF FE.
		/// </summary>
		protected bool setrawcelldata(uint n, UInt64 val, out bool altered)
		{
			// Data insertion for unscaled values. Converts everything up to UInt64.

			altered = false;

			if ((Data == null) || (n >= m_numbercells)) { return (false); }

			byte a = 0;
			byte b;
			uint cell = m_bytespercell * n;

			altered = false;

			for (a = 0; a < m_bytespercell; a++)
			{
				b = (byte)(val & 0xff);
				// altered is raised only when a byte really changes, so rewriting the same value
				// reports no alteration, although Virgin is still cleared below.
				if (Data[((cell + m_bytespercell) - a) - 1] != b) { Data[((cell + m_bytespercell) - a) - 1] = b; altered = true; }
				val >>= 8;
			}

			Virgin = false;
			return (true);
		}

		/// <summary>
		/// Converts val to a 4- or 8-byte buffer first and copies it in the converter's byte order.
		/// A 4-byte cell narrows val to float first, losing any precision beyond single precision.
		/// A failed conversion returns false before any byte is touched.
		/// </summary>
		protected bool setcellfloat(uint n, double val, out bool altered)
		{
			// Data insertion for scaled floating point values.

			altered = false;

			if ((Data == null) || (n >= m_numbercells) || ((m_bytespercell != 4) && (m_bytespercell != 8))) { return (false); }

			byte a;
			uint cell;

			byte[] temp;

			if (m_bytespercell == 4)
			{
				temp = new byte[4];
				if (!ByteFloatConverter.FloatToBytes((float)val, temp, true)) { return (false); }
			}
			else
			{
				temp = new byte[8];
				if (!ByteFloatConverter.DoubleToBytes(val, temp, true)) { return (false); }
			}

			cell = m_bytespercell * n;
			altered = false;

			for (a = 0; a < m_bytespercell; a++)
			{
				if (Data[(cell + a)] != temp[a]) { Data[(cell + a)] = temp[a]; altered = true; }
			}

			Virgin = false;
			return (true);
		}

		/// <summary>
		/// Returns the StateMap entry matching a value, or null when no map is set.
		/// </summary>
		protected EC3.Ec3StateMapping gettextmapping(Int64 data)
		{
			if (StateMap == null) { return (null); }
			return (StateMap.Match(data));
		}

		protected EC3.Ec3StateMapping gettextmapping(double data)
		{
			if (StateMap == null) { return (null); }
			return (StateMap.Match(data));
		}

		/// <summary>
		/// Inclusive test against the range Create derived; with 1-byte unsigned cells, 255 passes
		/// and 256 fails.
		/// </summary>
		public bool WithinDecimalBounds(Int64 val)
		{
			if (val < m_decimalminimum) { return (false); }
			if (val > m_decimalmaximum) { return (false); }
			return (true);
		}

		/// <summary>
		/// Stores the value's low bytes without clamping or sign checks, so a 1-byte cell given
		/// 0x1FF stores FF.
		/// </summary>
		public bool SetRawCellData(uint x, uint y, uint z, UInt64 data, out bool altered)
		{
			altered = false;

			// Setting of raw data (ignores signed/unsigned - the GUI must handle any used of negative
			// values appropriately).

			uint cell = getcellnumber(x, y, z);

			if ((cell >= m_numbercells) || (Data == null)) { return (false); }

			return (setrawcelldata(cell, data, out altered));
		}

		public bool SetRawCellData(uint x, uint y, UInt64 data, out bool altered) { return (SetRawCellData(x, y, 0, data, out altered)); }
		public bool SetRawCellData(uint x, UInt64 data, out bool altered) { return (SetRawCellData(x, 0, 0, data, out altered)); }
		public bool SetRawCellData(UInt64 data, out bool altered) { return (SetRawCellData(0, 0, 0, data, out altered)); }

		/// <summary>
		/// Clamps to the decimal range before storing, so a 1-byte unsigned cell given 300 stores
		/// 255 and given -5 stores 0. The clamped value is then written as raw bytes.
		/// </summary>
		public bool SetCellData(uint x, uint y, uint z, Int64 data, out bool altered)
		{
			altered = false;

			// Setting of unscaled data - will only handle 1-8 byte data.

			uint cell = getcellnumber(x, y, z);

			if ((cell >= m_numbercells) || (Data == null)) { return (false); }

			if (data < m_decimalminimum) { data = m_decimalminimum; }
			if (data > m_decimalmaximum) { data = m_decimalmaximum; }

			return (setrawcelldata(cell, (UInt64)data, out altered));
		}

		public bool SetCellData(uint x, uint y, Int64 data, out bool altered) { return (SetCellData(x, y, 0, data, out altered)); }
		public bool SetCellData(uint x, Int64 data, out bool altered) { return (SetCellData(x, 0, 0, data, out altered)); }
		public bool SetCellData(Int64 data, out bool altered) { return (SetCellData(0, 0, 0, data, out altered)); }

		/// <summary>
		/// Whole-table form that copies every cell from the start of source, which must hold at
		/// least NumberBytes bytes.
		/// </summary>
		public bool SetCellData(byte[] source, bool bigendiansource, out bool altered) { return (SetCellData(source, 0, 0, m_numbercells, bigendiansource, out altered)); }

		/// <summary>
		/// Copies ncells cells from source into Data, with both start positions counted in cells. A
		/// big-endian source is copied byte for byte, and any other source is reversed within each
		/// cell: with 2-byte cells, a little-endian 34 12 becomes 12 34 in Data. Both ranges are
		/// checked before any byte moves.
		/// </summary>
		public bool SetCellData(byte[] source, uint targetstartcell, uint sourcestartcell, uint ncells, bool bigendiansource, out bool altered)
		{

			altered = false;

			// Copies byte data from a byte array into the native array. Performs endian flipping where necessary.
			// Used for injecting data from other parts of the system (pre-EC3 and non-EC3 probably).

			if ((source == null) || (Data == null) || (m_bytespercell == 0) || (m_numbercells == 0) || (m_numberbytes == 0)) { return (false); }
			if (targetstartcell + ncells - 1 >= m_numbercells) { return (false); }

			uint sourcebyte;
			UInt32 a;
			uint targetbyte;
			byte b;

			sourcebyte = sourcestartcell * m_bytespercell;
			if (sourcebyte + (m_bytespercell * ncells) - 1 >= source.Length) { return (false); }
			targetbyte = targetstartcell * m_bytespercell;

			for (a = 0; a < ncells; a++)
			{

				for (b = 0; b < m_bytespercell; b++)
				{
					if (bigendiansource) { if (Data[targetbyte + b] != source[sourcebyte + b]) { Data[targetbyte + b] = source[sourcebyte + b]; altered = true; } }
					else { if (Data[(targetbyte + m_bytespercell - 1) - b] != source[sourcebyte + b]) { Data[(targetbyte + m_bytespercell - 1) - b] = source[sourcebyte + b]; altered = true; } }
				}

				sourcebyte += m_bytespercell;
				targetbyte += m_bytespercell;
			}

			Virgin = false;

			return (true);
		}

		/// <summary>
		/// Copies Int64 values cell by cell without clamping, so each value is cut to its low
		/// m_bytespercell bytes. Both ranges are checked first, so the loop fails only if
		/// setrawcelldata does.
		/// </summary>
		public bool SetCellData(Int64[] source, uint sourcestart, uint targetstart, uint ncells, out bool altered)
		{
			altered = false;

			// Copies Int64 data from an array (e.g. an MCC2 2-dimensional, 1-byte-per-cell array) into the native table.

			if ((source == null) || (Data == null) || (m_bytespercell == 0) || (m_numbercells == 0) || (m_numberbytes == 0)) { return (false); }
			if ((targetstart + ncells - 1 >= m_numbercells) || (sourcestart + ncells - 1 >= source.Length)) { return (false); }

			uint a;
			bool newaltered;

			altered = false;
			for (a = 0; a < ncells; a++)
			{
				if (!setrawcelldata(targetstart + a, (UInt64)source[sourcestart + a], out newaltered)) { return (false); }
				altered = altered || newaltered;
			}

			Virgin = false;

			return (true);
		}

		public bool SetCellData(Int64[] source, out bool altered) { return (SetCellData(source, 0, 0, m_numbercells, out altered)); }

		/// <summary>
		/// Copies a rectangle from a source indexed [x, y], checking both source and target
		/// positions against TableWidth and TableHeight. Because y is the fastest index, each x
		/// column is a run of consecutive cells, so cell only needs incrementing inside the inner
		/// loop. Values are stored without clamping.
		/// </summary>
		public bool SetCellData(Int64[,] source, uint sourcex1, uint sourcey1, uint targetx1, uint targety1, uint width, uint height, out bool altered)
		{
			altered = false;

			// Copies Int64 data from an MCC2-style array to native data.

			if ((source == null) || (Data == null)) { return (false); }
			if ((sourcex1 + width - 1 >= TableWidth) || (targetx1 + width - 1 >= TableWidth)) { return (false); }
			if ((sourcey1 + height - 1 >= TableHeight) || (targety1 + height - 1 >= TableHeight)) { return (false); }

			uint x;
			uint cell;
			uint y;
			bool newaltered;

			altered = false;
			for (x = 0; x < width; x++)
			{
				cell = getcellnumber(targetx1 + x, targety1);
				for (y = 0; y < height; y++) { setrawcelldata(cell, (UInt64)source[(sourcex1 + x), (sourcey1 + y)], out newaltered); altered = altered || newaltered; cell++; }
			}

			Virgin = false;

			return (true);
		}

		public bool SetCellData(Int64[,] source, out bool altered) { return (SetCellData(source, 0, 0, 0, 0, this.TableWidth, this.TableHeight, out altered)); }

		/// <summary>
		/// Copies bytes unchanged, with no reordering within cells and no alteration tracking.
		/// Offsets count bytes, not cells, and both ends are range-checked first.
		/// </summary>
		public bool CopyByteData(byte[] source, uint sourceoffset, uint targetoffset, uint nbytes)
		{
			if (Data == null) { return (false); }

			// Byte-by-byte copy of bytes from a source array into the internal array.

			if ((source == null) || (nbytes == 0) || (sourceoffset + nbytes > source.Length) || (targetoffset + nbytes > Data.Length)) { return (false); }

			uint t;
			uint s;

			s = sourceoffset;
			t = targetoffset;
			while (nbytes > 0)
			{
				Data[t] = source[s];
				t++;
				nbytes--;
				s++;
			}

			Virgin = false;

			return (true);
		}

		/// <summary>
		/// With reverse false this matches CopyByteData. With reverse true, targetoffset counts
		/// back from the last byte and writing runs backwards: for 4 bytes, offset 0 and nbytes 2
		/// write source[0] to Data[3] and source[1] to Data[2].
		/// </summary>
		public bool SetByteData(byte[] source, uint sourceoffset, uint targetoffset, uint nbytes, bool reverse)
		{

			if (Data == null) { return (false); }

			// Inserts into the model's internal native array from a foreign byte array (i.e. no flipping).

			if ((source == null) || (nbytes == 0) || (sourceoffset + nbytes > source.Length) || (targetoffset + nbytes > Data.Length)) { return (false); }

			uint t;
			uint s;

			if (!reverse) { t = targetoffset; }
			else { t = (m_numberbytes - 1) - targetoffset; }
			s = sourceoffset;

			while (nbytes > 0)
			{
				Data[t] = source[s];
				if (!reverse) { t++; }
				else { t--; }
				nbytes--;
				s++;
			}

			Virgin = false;

			return (true);
		}

		// Return the raw data from a cell.

		public UInt64 GetRawCellData(uint x, uint y, uint z)
		{
			// Out-of-range coordinates read as 0 through getrawcelldata.
			return (getrawcelldata(getcellnumber(x, y, z)));
		}

		public UInt64 GetRawCellData(uint x, uint y) { return (getrawcelldata(getcellnumber(x, y))); }
		/// <summary>
		/// The one-argument forms take x as a plain cell index, not a coordinate.
		/// </summary>
		public UInt64 GetRawCellData(uint x) { return (getrawcelldata(x)); }
		public UInt64 GetRawCellData() { return (getrawcelldata(0)); }

		// Return the signed data from a cell.

		public Int64 GetCellData(uint x, uint y, uint z)
		{
			// Signed cell data.

			return (getcelldata(getcellnumber(x, y, z)));
		}

		/// <summary>
		/// Returns the signed value, sign-extended from the cell's top bit when m_signed is set.
		/// The two-coordinate form ignores z, and the one-argument form takes a cell index.
		/// </summary>
		public Int64 GetCellData(uint x, uint y) { return (getcelldata(getcellnumber(x, y))); }
		public Int64 GetCellData(uint x) { return (getcelldata(x)); }
		public Int64 GetCellData() { return (getcelldata(0)); }

		// Transfers the cell data into a user-supplied byte array.

		public bool GetCellData(byte[] target, bool bigendiantarget)
		{
			// Byte array copying.

			if ((target == null) || (Data == null)) { return (false); }
			// target must hold NumberBytes bytes. For a little-endian target each cell's bytes are
			// reversed, so 12 34 in Data is written as 34 12.
			if (target.Length < m_numberbytes) { return (false); }

			UInt32 a;
			uint targetbyte;
			byte b;

			targetbyte = 0;

			for (a = 0; a < m_numbercells; a++)
			{

				for (b = 0; b < m_bytespercell; b++)
				{
					if (bigendiantarget) { target[targetbyte + b] = Data[targetbyte + b]; }
					else { target[(targetbyte + m_bytespercell - 1) - b] = Data[targetbyte + b]; }
				}

				targetbyte += m_bytespercell;
			}

			return (true);
		}

		/// <summary>
		/// Copies ncells cells from sourcestartcell to targetstartcell, both counted in cells, with
		/// the same reversal within each cell for a little-endian target.
		/// </summary>
		public bool GetCellData(byte[] target, uint targetstartcell, uint sourcestartcell, uint ncells, bool bigendiantarget)
		{
			// Byte array copying.

			if ((target == null) || (Data == null) || (m_bytespercell == 0) || (m_numbercells == 0) || (m_numberbytes == 0)) { return (false); }
			if (sourcestartcell + ncells - 1 >= m_numbercells) { return (false); }

			uint sourcebyte;
			UInt32 a;
			uint targetbyte;
			byte b;

			sourcebyte = sourcestartcell * m_bytespercell;
			targetbyte = targetstartcell * m_bytespercell;
			if (targetbyte + (m_bytespercell * ncells) - 1 >= target.Length) { return (false); }

			for (a = 0; a < ncells; a++)
			{

				for (b = 0; b < m_bytespercell; b++)
				{
					if (bigendiantarget) { target[targetbyte + b] = Data[sourcebyte + b]; }
					else { target[(targetbyte + m_bytespercell - 1) - b] = Data[sourcebyte + b]; }
				}

				sourcebyte += m_bytespercell;
				targetbyte += m_bytespercell;
			}

			return (true);
		}

		/// <summary>
		/// Exports sign-extended values, so a 1-byte FE exports as -2 when signed and as 254 when
		/// unsigned.
		/// </summary>
		public bool GetCellData(Int64[] target, uint sourcestart, uint targetstart, uint ncells)
		{
			// Int64[] copying - MCC2-style.

			if ((target == null) || (Data == null) || (m_bytespercell == 0) || (m_numbercells == 0) || (m_numberbytes == 0)) { return (false); }
			if ((targetstart + ncells - 1 >= target.Length) || (sourcestart + ncells - 1 >= m_numbercells)) { return (false); }

			uint a;

			for (a = 0; a < ncells; a++) { target[targetstart + a] = getcelldata(sourcestart + a); }

			return (true);
		}

		public bool GetCellData(Int64[] target) { return (GetCellData(target, 0, 0, m_numbercells)); }

		/// <summary>
		/// Fills target[x, y] from a rectangle of cells, walking each x column as consecutive cells
		/// just as the matching SetCellData does.
		/// </summary>
		public bool GetCellData(Int64[,] target, uint sourcex1, uint sourcey1, uint targetx1, uint targety1, uint width, uint height)
		{
			// Int64[,] copying - MCC2-style.

			if ((target == null) || (Data == null)) { return (false); }
			if ((sourcex1 + width - 1 >= TableWidth) || (targetx1 + width - 1 >= TableWidth)) { return (false); }
			if ((sourcey1 + height - 1 >= TableHeight) || (targety1 + height - 1 >= TableHeight)) { return (false); }

			uint x;
			uint cell;
			uint y;

			for (x = 0; x < width; x++)
			{
				cell = getcellnumber(sourcex1 + x, sourcey1);
				for (y = 0; y < height; y++) { target[(targetx1 + x), (targety1 + y)] = getcelldata(cell); cell++; }
			}

			return (true);
		}

		public bool GetCellData(Int64[,] target) { return (GetCellData(target, 0, 0, 0, 0, TableWidth, TableHeight)); }

		/// <summary>
		/// Floating cells accept any value and unscaled integer cells accept none. Otherwise the
		/// value must inverse-scale with a Success result; the decimal range is not checked.
		/// </summary>
		public bool WithinScaledBounds(double val)
		{
			// Tests whether val lies within the bounds of the scaling used in this instance, return true if so.

			if (m_isfloatingpoint) { return (true); }
			if (Scaling == null) { return (false); }

			Int64 x;

			ScaleDataResult r = Scaling.InverseScaleData(val, out x);
			if (r != ScaleDataResult.Success) { return (false); }
			return (true);
		}

		/// <summary>
		/// Without Scaling the value is truncated toward zero by the Int64 cast, so 2.7 gives 2 and
		/// -2.7 gives -2. With Scaling it is inverse-scaled, clamped into the decimal range and
		/// scaled back, which yields a value the cell can store.
		/// </summary>
		public double ClosestRepresentableValue(double val)
		{
			// Returns the closest representable value in the native table. IsFloatingPoint doesn't apply and is unaltered.

			if (m_isfloatingpoint) { return (val); }
			if (Scaling == null) { return ((Int64)val); }

			double result;
			Int64 temp;

			// BelowMinimum and BelowMaximum results still go on to the clamp; any other result
			// returns 0.0.
			ScaleDataResult r = Scaling.InverseScaleData(val, out temp);
			if (r == ScaleDataResult.Success) { }
			else if (r == ScaleDataResult.BelowMinimum) { }
			else if (r == ScaleDataResult.BelowMaximum) { }
			else { return (0.0); }

			if (temp < m_decimalminimum) { temp = m_decimalminimum; }
			if (temp > m_decimalmaximum) { temp = m_decimalmaximum; }

			// The result of this forward scaling is not checked, so result holds whatever
			// ScaleData wrote.
			Scaling.ScaleData(temp, out result);

			return (result);
		}

		/// <summary>
		/// Routes by cell kind: floats are written as floats, unscaled integers as the double cast
		/// to UInt64, and scaled values through inverse scaling. Unlike SetCellData and
		/// ClosestRepresentableValue, nothing here clamps to the decimal range, so only the low
		/// bytes of an out-of-range result are kept.
		/// </summary>
		public bool SetValue(uint x, uint y, uint z, double val, out bool altered)
		{
			altered = false;

			uint cell = getcellnumber(x, y, z);

			if ((cell >= m_numbercells) || (Data == null)) { return (false); }

			if (m_isfloatingpoint) { return (setcellfloat(cell, val, out altered)); }

			if (Scaling == null) { return (setrawcelldata(cell, (UInt64)val, out altered)); }

			Int64 temp;

			// Accepts the same results as ClosestRepresentableValue; any other result returns
			// false and leaves the cell unchanged.
			ScaleDataResult r = Scaling.InverseScaleData(val, out temp);
			if (r == ScaleDataResult.Success) { }
			else if (r == ScaleDataResult.BelowMinimum) { }
			else if (r == ScaleDataResult.BelowMaximum) { }
			else { return (false); }

			return (setrawcelldata(cell, (UInt64)temp, out altered));
		}

		public bool SetValue(uint x, uint y, double val, out bool altered) { return (SetValue(x, y, 0, val, out altered)); }
		public bool SetValue(uint x, double val, out bool altered) { return (SetValue(x, 0, 0, val, out altered)); }
		public bool SetValue(double val, out bool altered) { return (SetValue(0, 0, 0, val, out altered)); }

		/// <summary>
		/// Reverses SetValue: floats come back as stored, unscaled integers as their signed value,
		/// and scaled cells as ScaleData of the signed value. Out-of-range coordinates and scaling
		/// failures both return 0.
		/// </summary>
		public double GetValue(uint x, uint y, uint z)
		{
			double accu = 0;
			uint cell = getcellnumber(x, y, z);
			Int64 temp = 0;

			if ((cell >= m_numbercells) || (Data == null)) { return (0); }

			if (m_isfloatingpoint) { return (getcellfloat(cell)); }

			temp = getcelldata(cell);

			if (Scaling == null) { return ((double)temp); }

			ScaleDataResult result = Scaling.ScaleData(temp, out accu);
			if (result != ScaleDataResult.Success) { return (0); }

			return (accu);
		}

		public double GetValue(uint x, uint y) { return (GetValue(x, y, 0)); }
		public double GetValue(uint x) { return (GetValue(x, 0, 0)); }
		public double GetValue() { return (GetValue(0, 0, 0)); }

		/// <summary>
		/// Builds the display text for a scaled cell and returns the unit symbol through units. A
		/// virgin blob gives "-", an infinite result gives "∞", and any other failure returns "E!"
		/// plus the result name with no units added.
		/// </summary>
		protected string formatscaled(Int64 data, DataStringFormat flags, out string units)
		{
			ScaleDataResult r;
			double v = 0.0;
			string s = "-";
			units = null;
			if (Scaling != null) { units = Scaling.UnitSymbol; }
			if (!Virgin)
			{
				if (Scaling != null)
				{
					r = Scaling.ScaleData(data, out v);
					if (r == ScaleDataResult.Infinite) { s = "∞"; }
					else if (r == ScaleDataResult.Success)
					{
						// Perform the scaling/formatting.

						string t;

						// DecimalPlaces sets the digits: F gives plain digits and N adds group
						// separators, both under the current culture. With 2 places, 1234.5
						// becomes 1234.50, or 1,234.50 with grouping in a culture that uses
						// commas. MinDecimalPlaces is tested first and wins over MaxDecimalPlaces,
						// in which case the default ToString format is used.
						if ((flags & DataStringFormat.ScaledGroupDigits) == 0) { t = String.Format("F{0}", Scaling.DecimalPlaces); }
						else { t = String.Format("N{0}", Scaling.DecimalPlaces); }

						if ((flags & DataStringFormat.MinDecimalPlaces) == DataStringFormat.MinDecimalPlaces) { t = ""; }
						else if ((flags & DataStringFormat.MaxDecimalPlaces) == DataStringFormat.MaxDecimalPlaces)
						{
							if ((flags & DataStringFormat.ScaledGroupDigits) == 0) { t = String.Format("F{0}", Scaling.MaximumDecimalPlaces); }
							else { t = String.Format("N{0}", Scaling.MaximumDecimalPlaces); }
						}

						s = v.ToString(t);
					}
					else
					{
						s = String.Format("E!{0}", r.ToString());
						return (s);
					}
				}
				else { s = data.ToString(); }
			}

			// IncludeUnits adds the symbol after a space. IncludeUnitName, for non-custom units,
			// adds the singular title when v is exactly 1.0 and the plural title otherwise, so a
			// virgin cell, where v stays 0.0, takes the plural. With both flags the text is the
			// value, a space, the title and then the symbol in brackets, as in 1.00 metre(m).
			bool units_override = false;
			if ((flags & DataStringFormat.IncludeUnits) == DataStringFormat.IncludeUnits) { units_override = true; }

			string t2 = "";
			bool use_units = false;
			if ((flags & DataStringFormat.IncludeUnitName) == DataStringFormat.IncludeUnitName)
			{
				if ((Scaling != null) && (!Scaling.IsCustomUnit))
				{
					use_units = true;
					if (v != 1.0) { t2 = Scaling.UnitPluralTitle; }
					else { t2 = Scaling.UnitSingularTitle; }
					// A missing title falls back to the symbol and cancels the bracketed symbol,
					// so the symbol is not shown twice.
					if (t2 == null) { t2 = Scaling.UnitSymbol; units_override = false; }
				}
			}

			if (units_override || use_units)
			{
				s += " ";
				if (use_units)
				{
					s += t2;
					if (units_override) { s = (s + "(" + units + ")"); }
				}
				else { s += units; }
			}

			return (s);
		}

		/// <summary>
		/// Chooses one rendering in priority order: scaled text unless NoScaling is set, then the
		/// mapped title unless NoTextMap is set, then raw ASCII or a radix string. Out-of-range
		/// coordinates return null.
		/// </summary>
		public string GetString(uint x, uint y, uint z, DataStringFormat flags)
		{
			string s = null;
			string u = null;

			s = null; // Resulting display string.

			uint cell = getcellnumber(x, y, z);

			if ((cell >= m_numbercells) || (Data == null)) { return (null); }

			Int64 rawdata = getcelldata(cell);

			EC3.Ec3StateMapping t = gettextmapping(rawdata);

			if ((Scaling != null) && ((flags & DataStringFormat.NoScaling) == 0)) { return (formatscaled(rawdata, flags, out u)); }
			else if ((t != null) && ((flags & DataStringFormat.NoTextMap) == 0))
			{
				if (!Virgin) { s = t.Identity.Title; }
				else { s = "-"; }
				return (s);
			}
			else
			{
				// Generate string in a particular format.

				byte a = 0;
				uint cellbyte;

				if (((flags & DataStringFormat.Ascii) == DataStringFormat.Ascii) || ((flags & DataStringFormat.ReverseAscii) == DataStringFormat.ReverseAscii))
				{
					cellbyte = cell * m_bytespercell;

					// Each byte becomes one character, with bytes below 32 shown as ¿;
					// ReverseAscii reads the cell from its last byte to its first.
					if ((flags & DataStringFormat.Ascii) == DataStringFormat.Ascii) { for (a = 0; a < m_bytespercell; a++) { if (Data[cellbyte + a] < 32) { s += "¿"; } else { s += (Char)Data[cellbyte + a]; } } }
					else
					{
						cellbyte += (uint)(m_bytespercell - 1);
						for (a = 0; a < m_bytespercell; a++) { if (Data[cellbyte - a] < 32) { s += "¿"; } else { s += (Char)Data[cellbyte - a]; } }
					}
				}
				else
				{
					Int32 radix = 16, length;
					string radidx = "h";

					// Read in hex as default - if data type not allowable though radix stays
					// at 16 and hexadecimal padding applies.

					length = m_bytespercell * 2;
					u = "#hex";

					// Hex is the default. Binary, Decimal and Octal are tested in that order, so
					// when several are set the last matching one wins, and Octal beats all of
					// them.
					if ((flags & DataStringFormat.Binary) == DataStringFormat.Binary)
					{
						radix = 2;
						radidx = "b";
						length = m_bytespercell * 8;
						u = "#bin";
					}

					if ((flags & DataStringFormat.Decimal) == DataStringFormat.Decimal)
					{
						radix = 10;
						radidx = "d";
						// The decimal width is 5 digits per pair of bytes plus 3 for an odd byte:
						// 1 byte gives 3, 2 bytes give 5, and 3 bytes give 8.
						length = ((m_bytespercell / 2) * 5) + ((m_bytespercell % 2) * 3);
						u = "#dec";
					}

					if ((flags & DataStringFormat.Octal) == DataStringFormat.Octal)
					{
						radix = 8;
						radidx = "o";
						length = m_bytespercell * 3;
						u = "#oct";
					}

					// Convert.ToString with radix 2, 8 or 16 shows a negative value as its full
					// 64-bit two's complement, so a signed 1-byte FE prints in hex as
					// FFFFFFFFFFFFFFFE, longer than any padding.
					if (!Virgin) { s = Convert.ToString(rawdata, radix); s = s.ToUpper(); }
					else { s = "-"; }

					// Non-decimal strings are zero-padded unless NoBinaryPadding is set; decimal
					// strings are padded only when DecimalPadding is set.
					if ((flags & DataStringFormat.Decimal) == 0) { if ((flags & DataStringFormat.NoBinaryPadding) == 0) { s = s.PadLeft(length, '0'); } }
					else { if ((flags & DataStringFormat.DecimalPadding) == DataStringFormat.DecimalPadding) { s = s.PadLeft(length, '0'); } }

					if ((flags & DataStringFormat.IncludeBase) == DataStringFormat.IncludeBase) { s += radidx; }

					if ((flags & DataStringFormat.IncludeUnits) == DataStringFormat.IncludeUnits) { s += " "; s += u; }
				}
			}

			return (s);
		}

		/// <summary>
		/// Follows the same priority and formatting as GetString but returns a StateString. Its
		/// colours come from the matched state mapping whichever branch renders the value, and for
		/// raw formats its unit text is taken from the application settings.
		/// </summary>
		public StateString GetDataString(uint x, uint y, uint z, DataStringFormat flags)
		{
			// Returns an object that can be used to enable colourisation of the text output, based on
			// settings in the supplied data instance.

			StateString result = new StateString();

			// Get the string, then apply any highlight annotations.

			uint cell = getcellnumber(x, y, z);

			if ((cell >= m_numbercells) || (Data == null)) { return (null); }

			Int64 rawdata = getcelldata(cell);

			EC3.Ec3StateMapping t = gettextmapping(rawdata);

			if (t != null)
			{
				// Add colourisation info to the string object.

				if (t.HasHighlightColour) { result.HighlightColour = (UInt32)t.HighlightColour; }
				if (t.HasSecondaryColour) { result.SecondaryColour = (UInt32)t.SecondaryColour; }
			}

			string u;

			if ((Scaling != null) && ((flags & DataStringFormat.NoScaling) == 0))
			{
				// Set the scaled data.
				result.ValueText = formatscaled(rawdata, flags, out u);
				result.UnitText = u;
				return (result);
			}
			else if ((t != null) && ((flags & DataStringFormat.NoTextMap) == 0))
			{
				// Set mapped data
				if (!Virgin) { result.ValueText = t.Identity.Title; }
				else { result.ValueText = "-"; }
				return (result);
			}
			else
			{
				// Generate string in a particular format.

				byte a = 0;
				uint cellbyte;

				if (((flags & DataStringFormat.Ascii) == DataStringFormat.Ascii) || ((flags & DataStringFormat.ReverseAscii) == DataStringFormat.ReverseAscii))
				{
					cellbyte = cell * m_bytespercell;

					if ((flags & DataStringFormat.Ascii) == DataStringFormat.Ascii)
					{
						for (a = 0; a < m_bytespercell; a++)
						{
							if (Data[cellbyte + a] < 32) { result.ValueText += "¿"; }
							else { result.ValueText += (Char)Data[cellbyte + a]; }
						}
					}
					else
					{
						cellbyte += (uint)(m_bytespercell - 1);
						for (a = 0; a < m_bytespercell; a++)
						{
							if (Data[cellbyte - a] < 32) { result.ValueText += "¿"; }
							else { result.ValueText += (Char)Data[cellbyte - a]; }
						}
					}
				}
				else
				{
					Int32 radix = 16, length;
					string radidx = "h";

					// Read in hex as default - if data type not allowable though radix stays
					// at 16 and hexadecimal padding applies.

					length = m_bytespercell * 2;
					result.UnitText = EldaRix.Properties.Settings.Default.Text_DataFormatSymbol_Hexadecimal;

					if ((flags & DataStringFormat.Binary) == DataStringFormat.Binary)
					{
						radix = 2;
						radidx = "b";
						length = m_bytespercell * 8;
						result.UnitText = EldaRix.Properties.Settings.Default.Text_DataFormatSymbol_Binary;
					}

					if ((flags & DataStringFormat.Decimal) == DataStringFormat.Decimal)
					{
						radix = 10;
						radidx = "d";
						length = ((m_bytespercell / 2) * 5) + ((m_bytespercell % 2) * 3);
						result.UnitText = EldaRix.Properties.Settings.Default.Text_DataFormatSymbol_Decimal;
					}

					if ((flags & DataStringFormat.Octal) == DataStringFormat.Octal)
					{
						radix = 8;
						radidx = "o";
						length = m_bytespercell * 3;
						result.UnitText = EldaRix.Properties.Settings.Default.Text_DataFormatSymbol_Octal;
					}

					if (!Virgin) { result.ValueText = Convert.ToString(rawdata, radix); result.ValueText = result.ValueText.ToUpper(); }
					else { result.ValueText = "-"; }

					if ((flags & DataStringFormat.Decimal) == 0) { if ((flags & DataStringFormat.NoBinaryPadding) == 0) { result.ValueText = result.ValueText.PadLeft(length, '0'); } }
					else { if ((flags & DataStringFormat.DecimalPadding) == DataStringFormat.DecimalPadding) { result.ValueText = result.ValueText.PadLeft(length, '0'); } }

					if ((flags & DataStringFormat.IncludeBase) == DataStringFormat.IncludeBase) { result.ValueText += radidx; }

					if ((flags & DataStringFormat.IncludeUnits) == DataStringFormat.IncludeUnits) { result.ValueText += " "; result.ValueText += result.UnitText; }
				}
			}

			return (result);
		}

		/// <summary>
		/// Bundles a cell's integer value, text, state identity, colours, scaled value and change
		/// status. Out-of-range coordinates return null, and a virgin blob or missing data returns
		/// the new cell before the Initialized status is added.
		/// </summary>
		public DataCell GetCell(uint x, uint y, uint z, DataStringFormat flags)
		{
			DataCell result = new DataCell();
			uint cell = getcellnumber(x, y, z);
			if (cell >= m_numbercells) { return (null); }
			if ((Virgin) || (Data == null)) { return (result); }
			result.Status = result.Status | DataCellStatus.Initialized;

			result.Decimal = getcelldata(cell);
			// GetString works out the cell again from the same coordinates, so the text follows
			// the same rendering priority as elsewhere.
			result.Text = GetString(x, y, z, flags);

			EC3.Ec3StateMapping t = gettextmapping(result.Decimal.Value);
			if (t != null)
			{
				result.StateIdentity = t.Identity;
				// Only non-zero colours are copied, so a colour of 0 leaves that field as
				// constructed.
				if (t.HighlightColour != 0) { result.HighlightColour = t.HighlightColour; }
				if (t.SecondaryColour != 0) { result.SecondaryColour = t.SecondaryColour; }
			}

			Int64 d;
			Int64 s;

			if (Scaling != null)
			{
				double v;
				ScaleDataResult r = Scaling.ScaleData(result.Decimal.Value, out v);
				// A failed scaling is recorded as NaN rather than as a number.
				if (r != ScaleDataResult.Success) { v = Double.NaN; }
				result.Scaled = v;
				result.UnitSymbol = Scaling.UnitSymbol;
			}

			// Compares the signed value with the snapshot's value to set ValueIncreased or
			// ValueDecreased; equal values set neither flag. Floating cells are skipped because
			// their bytes are read here as integers.
			if ((DataSnapshot != null) && (Data != null) && (!m_isfloatingpoint))
			{
				d = result.Decimal.Value;
				s = getsnapshotcelldata(cell);
				if (d > s) { result.Status = result.Status | DataCellStatus.ValueIncreased; }
				if (d < s) { result.Status = result.Status | DataCellStatus.ValueDecreased; }
			}

			return (result);
		}

		/// <summary>
		/// Parses text into the cell; text must not be null, since it is trimmed first. Without
		/// RawFormat bits the text goes to the state map, then to scaled parsing, and otherwise to
		/// plain decimal. With those bits it is parsed in the chosen radix or written as ASCII
		/// bytes.
		/// </summary>
		public bool SetValue(uint x, uint y, uint z, string text, DataStringFormat flags, out bool altered)
		{
			altered = false;

			text = text.Trim();

			if ((flags & DataStringFormat.RawFormat) == 0)
			{
				// A text-map miss does not fail; the text then gets a chance to be read as a
				// number.
				if (StateMap != null) { if ((flags & DataStringFormat.NoTextMap) == 0) { if (SetTextMappedStringValue(x, y, z, text, out altered)) { return (true); } } }

				if (Scaling != null)
				{
					if ((flags & DataStringFormat.NoScaling) == 0)
					{
						double d = 0.0;
						try { d = Convert.ToDouble(text); } catch { return (false); }
						return (SetValue(x, y, z, d, out altered));
					}
				}

				// Flags are replaced by Decimal alone, so any radix or ASCII bits passed in no
				// longer apply.
				flags = DataStringFormat.Decimal;
			}

			Int32 r;

			if ((flags & DataStringFormat.RawNumberFormat) != 0)
			{
				r = 10;
				if ((flags & DataStringFormat.Hexadecimal) == DataStringFormat.Hexadecimal) { r = 16; }
				if ((flags & DataStringFormat.Octal) == DataStringFormat.Octal) { r = 8; }
				// Later tests override earlier ones, so Binary wins over Octal and Octal wins over
				// Hexadecimal.
				if ((flags & DataStringFormat.Binary) == DataStringFormat.Binary) { r = 2; }

				// Non-decimal text is parsed unsigned and stored raw without clamping, so hex
				// "1FF" stores FF in a 1-byte cell. Decimal text is parsed signed and clamped, so
				// "300" stores 255 in an unsigned byte.
				if (r != 10)
				{
					UInt64 u = 0;
					try { u = Convert.ToUInt64(text, r); } catch { return (false); }
					return (SetRawCellData(x, y, z, u, out altered));
				}
				else
				{
					Int64 s = 0;
					try { s = Convert.ToInt64(text, 10); } catch { return (false); }
					return (SetCellData(x, y, z, s, out altered));
				}
			}

			uint cellbyte;
			int a;

			if ((flags & DataStringFormat.RawAsciiFormat) != 0)
			{
				cellbyte = getcellnumber(x, y, z);
				cellbyte *= BytesPerCell;

				// Text is written from the cell's first byte and may run into the next cells, up
				// to the end of the table. Writing past the end returns false after the earlier
				// bytes are already written; reversed text is written from its far end, so it
				// returns false before any byte is written.
				if ((cellbyte >= NumberBytes) || (this.Data == null) || (this.BytesPerCell == 0) || (text == null) || (text == "")) { return (false); }
				if (((flags & DataStringFormat.Ascii) != DataStringFormat.Ascii) && (cellbyte + text.Length > NumberBytes)) { return (false); }

				for (a = 0; a < text.Length; a++)
				{
					if (cellbyte + a >= NumberBytes) { return (false); }
					// Each character is cast to a byte, keeping only its low 8 bits; the altered
					// flag is never raised on this path.
					if ((flags & DataStringFormat.Ascii) == DataStringFormat.Ascii) { this.Data[cellbyte + a] = (byte)text[a]; }
					else { this.Data[(cellbyte + text.Length - 1) - a] = (byte)text[a]; }
				}

				Virgin = false;
				return (true);
			}

			// Reached when neither the number branch nor the ASCII branch took the flags.
			return (false);
		}

		public bool SetValue(uint x, uint y, string text, DataStringFormat flags, out bool altered) { return (SetValue(x, y, 0, text, flags, out altered)); }

		public bool SetValue(uint x, string text, DataStringFormat flags, out bool altered) { return (SetValue(x, 0, 0, text, flags, out altered)); }

		public bool SetValue(string text, DataStringFormat flags, out bool altered) { return (SetValue(0, 0, 0, text, flags, out altered)); }

		/// <summary>
		/// Writes values along x from the start position, one cell each. A failure stops the loop
		/// and returns false, leaving the earlier cells already written.
		/// </summary>
		public bool SetValues(uint x, uint y, uint z, string[] values, DataStringFormat flags, out bool altered)
		{
			altered = false;

			if (values == null) { return (false); }

			uint i;
			bool newaltered;

			for (i = 0; i < values.Length; i++) { if (!SetValue(x + i, y, z, values[i], flags, out newaltered)) { return (false); } altered = altered || newaltered; }

			return (true);
		}

		public bool SetValues(uint x, uint y, string[] values, DataStringFormat flags, out bool altered) { return (SetValues(x, y, 0, values, flags, out altered)); }
		public bool SetValues(uint x, string[] values, DataStringFormat flags, out bool altered) { return (SetValues(x, 0, 0, values, flags, out altered)); }
		public bool SetValues(string[] values, DataStringFormat flags, out bool altered) { return (SetValues(0, 0, 0, values, flags, out altered)); }

		/// <summary>
		/// The first array dimension runs along x and the second along y, so values[w, h] goes to
		/// (x + w, y + h); a 2x3 array fills x to x+1 and y to y+2. Like the one-dimensional form,
		/// it stops at the first failure and leaves earlier writes in place.
		/// </summary>
		public bool SetValues(uint x, uint y, uint z, string[,] values, DataStringFormat flags, out bool altered)
		{
			altered = false;
			if (values == null) { return (false); }

			uint height = (uint)values.GetLength(0);
			uint width = (uint)values.GetLength(1);
			uint h;
			uint w;
			bool newaltered;

			for (h = 0; h < width; h++) { for (w = 0; w < height; w++) { if (!SetValue(x + w, y + h, z, values[w, h], flags, out newaltered)) { return (false); } altered = altered || newaltered; } }

			return (true);
		}

		public bool SetValues(uint x, uint y, string[,] values, DataStringFormat flags, out bool altered) { return (SetValues(x, y, 0, values, flags, out altered)); }
		public bool SetValues(string[,] values, DataStringFormat flags, out bool altered) { return (SetValues(0, 0, 0, values, flags, out altered)); }

		/// <summary>
		/// Finds the mapping whose title matches text and writes the value it stands for. A decimal
		/// range stores its Integer1, clamped; a scaled range stores Value1 through SetValue; and a
		/// mask mapping changes only the masked bits.
		/// </summary>
		public bool SetTextMappedStringValue(uint x, uint y, uint z, string text, out bool altered)
		{
			altered = false;
			if (StateMap == null) { return (false); }

			uint cell = getcellnumber(x, y, z);
			if ((cell >= m_numbercells) || (Data == null)) { return (false); }

			EC3.Ec3StateMapping m = StateMap.ReverseMatch(text);
			if (m == null) { return (false); }

			switch (StateMap.MappingType)
			{
				case EC3.Ec3StateMappingType.DecimalRange:
					return (SetCellData(x, y, z, m.Integer1, out altered));
				case EC3.Ec3StateMappingType.ScaledRange:
					return (SetValue(x, y, z, m.Value1, out altered));
				case EC3.Ec3StateMappingType.Mask:
					// Clears the mask bits, then sets the target's bits under the mask: mask 0F,
					// target 05 and cell A3 give (A3 & F0) | 05 = A5.
					UInt64 t = GetRawCellData(x, y, z);
					UInt64 a = m.Mask & m.Target;
					UInt64 b = ~m.Mask;
					t &= b;
					t |= a;
					return (SetRawCellData(x, y, z, t, out altered));
				default: return (false);
			}
		}

		/// <summary>
		/// Replaces any previous snapshot. With no data the snapshot stays null, so IsModified then
		/// reports false.
		/// </summary>
		public void TakeSnapshotOfData()
		{
			// Takes a snapshot of the byte array data for future 'unsaved' indication, etc.

			DataSnapshot = null;

			if ((Data == null) || (NumberBytes == 0)) { return; }

			DataSnapshot = new byte[NumberBytes];
			for (uint a = 0; a < NumberBytes; a++) { DataSnapshot[a] = Data[a]; }
		}

		/// <summary>
		/// True when any byte differs from the snapshot; a virgin blob or one with no snapshot
		/// never counts as modified. Setting false takes a new snapshot, making the current bytes
		/// the baseline, and setting true throws.
		/// </summary>
		public bool IsModified
		{
			get
			{
				if ((Data == null) || (DataSnapshot == null) || (NumberBytes == 0) || (Virgin)) { return (false); }

				for (uint a = 0; a < NumberBytes; a++) { if (Data[a] != DataSnapshot[a]) { return (true); } }

				return (false);
			}

			set
			{
				if (value == false) { TakeSnapshotOfData(); return; }
				else { throw (new Exception("Attempt to set Modified status of a Blob to true.")); }
			}
		}

		/// <summary>
		/// Maps a stored EC3 format to flags for GetString. Scaled becomes NoTextMap, which keeps
		/// titles out; Text becomes NoScaling, which lets the title branch be reached. Unknown
		/// formats give Default.
		/// </summary>
		public static DataStringFormat DataStringFormatFromEc3DataFormat(EC3.Ec3DataFormat ec3format)
		{
			switch (ec3format)
			{
				case EC3.Ec3DataFormat.Ascii: return (DataStringFormat.Ascii);
				case EC3.Ec3DataFormat.Binary: return (DataStringFormat.Binary);
				case EC3.Ec3DataFormat.Decimal: return (DataStringFormat.Decimal);
				case EC3.Ec3DataFormat.Hexadecimal: return (DataStringFormat.Hexadecimal);
				case EC3.Ec3DataFormat.Octal: return (DataStringFormat.Octal);
				case EC3.Ec3DataFormat.ReverseAscii: return (DataStringFormat.ReverseAscii);
				case EC3.Ec3DataFormat.Scaled: return (DataStringFormat.NoTextMap);
				case EC3.Ec3DataFormat.Text: return (DataStringFormat.NoScaling);
				default: return (DataStringFormat.Default);
			}
		}

		/// <summary>
		/// Tests the flags in a fixed order and returns the first match, so combined flags resolve
		/// to Ascii before Binary, and so on down to NoTextMap; no match gives Auto.
		/// </summary>
		public static EC3.Ec3DataFormat Ec3DataFormatFromDataStringFormat(DataStringFormat dsformat)
		{
			if ((dsformat & DataStringFormat.Ascii) != 0) { return (EC3.Ec3DataFormat.Ascii); }
			if ((dsformat & DataStringFormat.Binary) != 0) { return (EC3.Ec3DataFormat.Binary); }
			if ((dsformat & DataStringFormat.Decimal) != 0) { return (EC3.Ec3DataFormat.Decimal); }
			if ((dsformat & DataStringFormat.Hexadecimal) != 0) { return (EC3.Ec3DataFormat.Hexadecimal); }
			if ((dsformat & DataStringFormat.Octal) != 0) { return (EC3.Ec3DataFormat.Octal); }
			if ((dsformat & DataStringFormat.ReverseAscii) != 0) { return (EC3.Ec3DataFormat.ReverseAscii); }
			if ((dsformat & DataStringFormat.NoScaling) != 0) { return (EC3.Ec3DataFormat.Text); }
			if ((dsformat & DataStringFormat.NoTextMap) != 0) { return (EC3.Ec3DataFormat.Scaled); }
			return (EC3.Ec3DataFormat.Auto);
		}
	}
}
