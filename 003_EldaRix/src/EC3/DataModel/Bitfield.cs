/*
 * Exposes a run of bits inside each cell of a parent DataItem's raw blob as a data provider of its
 * own. A read masks the parent's raw cell value: a single-bit definition yields a boolean, and a
 * wider one shifts the masked bits down by StartBit into an integer. A write reads the raw cell,
 * clears the masked bits, merges in the new bits and writes the whole cell back, so other bits
 * sharing that cell are kept. Loading, saving, update checks, initialization state and clearing
 * all go to the parent, which owns the blob; the bitfield itself only records its pending flags.
 */
using System;

using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
	public class Bitfield : BindableECUDataProvider
	{
		#region Properties

		public Ec3Bitfield Definition
		{
			get
			{
				return m_bindingsourcedefinition as Ec3Bitfield;
			}
			protected set
			{
				m_bindingsourcedefinition = value;
			}
		}

		public DataItem Parent { get; protected set; }

		/// <summary>
		/// Is the data in the raw data present resulting from reading the ECU local memory?
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				// The bits live in the parent's blob, so they are initialized exactly when the
				// parent is.
				return Parent.IsInitialized;
			}
		}

		#endregion Properties

		#region Construction

		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="definition"></param>
		/// <param name="parent">
		/// The data item holding the bits. (The copy index is taken from it.)
		/// </param>
		public Bitfield(VirtualECU owner, Ec3Bitfield definition, DataItem parent)
			: base(owner, parent.CopyIndex)
		{
			if (definition == null)
			{
				throw new Exception(@"ECUDataProvider derived type - Attempt to construct with no definition.");
			}

			Definition = definition;
			Parent = parent;

			build();
		}

		#endregion Construction

		#region Methods

		protected void build()
		{

		}

		public override bool RequestToLoad()
		{
			LoadPending = true;

			// The whole parent item is loaded, because the bits cannot be read apart from the cell
			// that holds them.
			return Parent.RequestToLoad();
		}

		public override bool RequestToSave()
		{
			SavePending = true;

			return Parent.RequestToSave();
		}

		public bool CheckForUpdate(DateTime updatetime)
		{
			return Parent.CheckForUpdate(updatetime);
		}

		public override ECURawDataCell GetCell(int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return null;
			}

			// An unread parent blob yields a default-constructed cell instead of raw data.
			if (Parent.RawData.Virgin)
			{
				return new ECURawDataCell();
			}

			ulong rawval = Parent.RawData.GetRawCellData((uint)x, (uint)y, (uint)z);

			ECURawDataCell result;

			if (Definition.IsSingleBit)
			{
				// True only when every bit in the mask is set; for a single-bit mask that is just
				// that bit.
				result = new ECURawDataCell((rawval & Definition.Mask) == Definition.Mask ? true : false);
			}
			else
			{
				// Example: Mask 0xF0 and StartBit 4 with raw cell 0x5A give (0x5A & 0xF0) >> 4 =
				// 5.
				result = new ECURawDataCell((long)((rawval & Definition.Mask) >> Definition.StartBit), Definition.NumberBits);
			}

			return result;
		}

		public override DataSetResult SetValue<T>(int x, int y, int z, T val, bool testonly)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return DataSetResult.OutOfRange;
			}

			// A bool only suits single-bit fields and a long only suits wider ones; the helpers
			// return FormatError on a mismatch, and any other type is NotSupported.
			if (typeof(T) == typeof(bool))
			{
				bool bval = Convert.ToBoolean(val, System.Globalization.CultureInfo.CurrentCulture);

				return setboolvalue(x, y, z, bval, testonly);
			}

			if (typeof(T) == typeof(long))
			{
				long ival = Convert.ToInt64(val, System.Globalization.CultureInfo.CurrentCulture);

				return setlongvalue(x, y, z, ival, testonly);
			}

			return DataSetResult.NotSupported;
		}

		protected DataSetResult setboolvalue(int x, int y, int z, bool val, bool testonly)
		{
			if (!Definition.IsSingleBit)
			{
				return DataSetResult.FormatError;
			}

			ulong rawval, rawnewval;

			// The full cell is read so that bits outside the mask can be written back unchanged.
			rawval = rawnewval = Parent.RawData.GetRawCellData((uint)x, (uint)y, (uint)z);

			if (val)
			{
				rawnewval |= Definition.Mask;
			}
			else
			{
				rawnewval &= ~Definition.Mask;
			}

			bool changed = false;
			bool result = false;

			if (!testonly)
			{
				result = Parent.RawData.SetRawCellData((uint)x, (uint)y, (uint)z, rawnewval, out changed);

				if (!result)
				{
					return DataSetResult.FormatError;
				}

				if (!changed)
				{
					return DataSetResult.NoChange;
				}

				return DataSetResult.Success;
			}
			else
			{
				// A test-only call writes nothing and predicts the result by comparing the old and
				// new cell values.
				if (rawval == rawnewval)
				{
					return DataSetResult.NoChange;
				}

				return DataSetResult.Success;
			}
		}

		protected DataSetResult setlongvalue(int x, int y, int z, long val, bool testonly)
		{
			if (Definition.IsSingleBit)
			{
				return DataSetResult.FormatError;
			}

			bool clipped = false;

			// Example with StartBit 4 and Mask 0xF0: 5 gives 0x50 and fits; 20 (0x14) gives 0x140
			// & 0xF0 = 0x40, which reads back as 4.
			ulong newrawval = ((ulong)val << Definition.StartBit) & Definition.Mask;

			// A value that loses bits to the mask does not read back equal, so it is reported as
			// Clipped but still stored in its truncated form; a negative value always lands here.
			if ((long)(newrawval >> Definition.StartBit) != val)
			{
				clipped = true;
			}

			ulong rawval, rawnewval;

			rawval = rawnewval = Parent.RawData.GetRawCellData((uint)x, (uint)y, (uint)z);

			// Clear the field's old bits first, then OR in the new ones.
			rawnewval &= ~(Definition.Mask);
			rawnewval |= newrawval;

			bool changed = false;
			bool result = false;

			if (!testonly)
			{
				result = Parent.RawData.SetRawCellData((uint)x, (uint)y, (uint)z, rawnewval, out changed);

				if (!result)
				{
					return DataSetResult.FormatError;
				}

				if (!changed)
				{
					return DataSetResult.NoChange;
				}

				// NoChange takes precedence, so a clipped value that leaves the cell unchanged
				// reports NoChange.
				if (clipped)
				{
					return DataSetResult.Clipped;
				}

				return DataSetResult.Success;
			}
			else
			{
				if (rawval == rawnewval)
				{
					return DataSetResult.NoChange;
				}

				if (clipped)
				{
					return DataSetResult.Clipped;
				}

				return DataSetResult.Success;
			}
		}

		public override void ClearData()
		{
			// This clears the whole parent item, including every other bitfield that shares its
			// cells.
			Parent.ClearData();
		}

		#endregion Methods
	}
}
