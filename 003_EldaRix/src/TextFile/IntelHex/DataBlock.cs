/*
 * Holds a block of bytes placed at a segment and address, where the absolute address is the
 * segment shifted left 16 plus the address. CompareAddress classifies another block or range
 * relative to this one. Merge and Mask use that result to reject disjoint or empty input, then
 * rebuild Data and split the new start back into Segment and Address. CopyData copies a slice with
 * bounds checks, and Offset moves the block without touching its bytes.
 */
namespace EldaRix.TextFile.IntelHex
{
	using System;

	public class DataBlock
	{
		#region Properties

		public UInt16 Segment;
		public UInt16 Address;

		public Byte[] Data;
		#endregion Properties

		#region Settings/Gettings

		public Int32 Length
		{
			get
			{
				if (this.Data == null)
					return 0;

				return this.Data.Length;
			}
		}

		/// <summary>
		/// For example, Segment 0x0001 and Address 0x0010 give 0x00010010.
		/// </summary>
		public UInt32 AbsoluteAddress { get { return ((UInt32)this.Segment << 16) + (UInt32)this.Address; } }
		/// <summary>
		/// This is the inclusive last byte; for an empty block it is one below AbsoluteAddress.
		/// </summary>
		public UInt32 AbsoluteEndAddress { get { return this.AbsoluteAddress + (UInt32)this.Length - 1; } }
		public UInt16 EndSegment { get { return (UInt16)((this.AbsoluteEndAddress & 0xFFFF0000) >> 16); } }
		public UInt16 EndAddress { get { return (UInt16)(this.AbsoluteEndAddress & 0xFFFF); } }
		#endregion Settings/Gettings

		#region Methods

		/// <summary>
		/// Classifies other from this block's point of view, and the order of the tests matters.
		/// With this block at 0x100–0x1FF: other 0x0F0–0x0FF gives IsContigousWithStart,
		/// 0x080–0x0EF gives Before, 0x180–0x27F gives HasStartOverlap, 0x0F0–0x17F gives
		/// HasEndOverlap, 0x120–0x130 gives Contains, and 0x080–0x27F gives IsContained.
		/// </summary>
		public DataBlockAddressCompare CompareAddress(DataBlock other)
		{
			if (other == null)
				return DataBlockAddressCompare.Invalid;

			if (other.Length == 0 || this.Length == 0)
				return DataBlockAddressCompare.Invalid;

			if (this.AbsoluteAddress == other.AbsoluteAddress && this.AbsoluteEndAddress == other.AbsoluteEndAddress)
				return DataBlockAddressCompare.IsSame;

			if (other.AbsoluteAddress < this.AbsoluteAddress && other.AbsoluteEndAddress < this.AbsoluteAddress)
			{
				if (other.AbsoluteEndAddress == (this.AbsoluteAddress - 1))
					return DataBlockAddressCompare.IsContigousWithStart;
				else
					return DataBlockAddressCompare.Before;
			}

			if (other.AbsoluteAddress > this.AbsoluteEndAddress && other.AbsoluteEndAddress > this.AbsoluteEndAddress)
			{
				if (other.AbsoluteAddress == (this.AbsoluteEndAddress + 1))
					return DataBlockAddressCompare.IsContigousWithEnd;
				else
					return DataBlockAddressCompare.After;
			}

			if (other.AbsoluteAddress >= this.AbsoluteAddress && other.AbsoluteAddress <= this.AbsoluteEndAddress &&
				other.AbsoluteEndAddress > this.AbsoluteEndAddress)
				return DataBlockAddressCompare.HasStartOverlap;

			if (other.AbsoluteAddress < this.AbsoluteAddress && other.AbsoluteEndAddress >= this.AbsoluteAddress &&
				other.AbsoluteEndAddress <= this.AbsoluteEndAddress)
				return DataBlockAddressCompare.HasEndOverlap;

			if (other.AbsoluteAddress >= this.AbsoluteAddress && other.AbsoluteEndAddress <= this.AbsoluteEndAddress)
				return DataBlockAddressCompare.Contains;

			if (other.AbsoluteAddress < this.AbsoluteAddress && other.AbsoluteEndAddress > this.AbsoluteEndAddress)
				return DataBlockAddressCompare.IsContained;

			return DataBlockAddressCompare.Invalid;
		}

		/// <summary>
		/// Applies the same classification and test order as the DataBlock overload, using the
		/// range's inclusive start and end.
		/// </summary>
		public DataBlockAddressCompare CompareAddress(AbsoluteAddressRange other)
		{
			if (other == null)
				return DataBlockAddressCompare.Invalid;

			if (other.Length == 0 || this.Length == 0)
				return DataBlockAddressCompare.Invalid;

			if (this.AbsoluteAddress == other.StartAddress && this.AbsoluteEndAddress == other.EndAddress)
				return DataBlockAddressCompare.IsSame;

			if (other.StartAddress < this.AbsoluteAddress && other.EndAddress < this.AbsoluteAddress)
			{
				if (other.EndAddress == (this.AbsoluteAddress - 1))
					return DataBlockAddressCompare.IsContigousWithStart;
				else
					return DataBlockAddressCompare.Before;
			}

			if (other.StartAddress > this.AbsoluteEndAddress && other.EndAddress > this.AbsoluteEndAddress)
			{
				if (other.StartAddress == (this.AbsoluteEndAddress + 1))
					return DataBlockAddressCompare.IsContigousWithEnd;
				else
					return DataBlockAddressCompare.After;
			}

			if (other.StartAddress >= this.AbsoluteAddress && other.StartAddress <= this.AbsoluteEndAddress &&
				other.EndAddress > this.AbsoluteEndAddress)
				return DataBlockAddressCompare.HasStartOverlap;

			if (other.StartAddress < this.AbsoluteAddress && other.EndAddress >= this.AbsoluteAddress &&
				other.EndAddress <= this.AbsoluteEndAddress)
				return DataBlockAddressCompare.HasEndOverlap;

			if (other.StartAddress >= this.AbsoluteAddress && other.EndAddress <= this.AbsoluteEndAddress)
				return DataBlockAddressCompare.Contains;

			if (other.StartAddress < this.AbsoluteAddress && other.EndAddress > this.AbsoluteEndAddress)
				return DataBlockAddressCompare.IsContained;

			return DataBlockAddressCompare.Invalid;
		}

		/// <summary>
		/// Replaces this block with the union of both blocks when they touch or overlap. Where the
		/// blocks overlap, this block's bytes win. For example, this block at 0x100 with 4 bytes
		/// and other at 0x102 with 4 bytes give 6 bytes at 0x100: 0x102–0x103 come from this block,
		/// and 0x104–0x105 come from other.
		/// </summary>
		public Boolean Merge(DataBlock other)
		{
			if (other == null)
				return false;

			DataBlockAddressCompare dbc = this.CompareAddress(other);
			if (dbc == DataBlockAddressCompare.After || dbc == DataBlockAddressCompare.Before || dbc == DataBlockAddressCompare.Invalid)
				return false;

			UInt32 startaddress = (UInt32)this.Segment << 16;
			startaddress += (UInt32)this.Address;

			if (other.AbsoluteAddress < startaddress)
				startaddress = other.AbsoluteAddress;

			UInt32 endaddress = this.AbsoluteEndAddress;
			if (other.AbsoluteEndAddress > endaddress)
				endaddress = other.AbsoluteEndAddress;

			UInt32 thislength = (UInt32)this.Length;
			UInt32 otherlength = (UInt32)other.Length;
			UInt32 totallength = endaddress - startaddress + 1;
			byte[] data = new byte[totallength];

			UInt32 offset = (this.AbsoluteAddress - startaddress);
			UInt32 end = offset + thislength - 1;
			for (UInt32 i = offset; i <= end; i++)
				data[i] = this.Data[i - offset];

			UInt32 otheroffset = (other.AbsoluteAddress - startaddress);
			UInt32 otherend = otheroffset + otherlength - 1;
			for (UInt32 i = otheroffset; i <= otherend; i++)
			{
				// Skips the positions already filled from this block, so only bytes outside it are
				// taken from other.
				if (i < offset || i > end)
					data[i] = other.Data[i - otheroffset];
			}

			this.Data = data;
			// Re-splits the union's start so that AbsoluteAddress matches the new Data.
			this.Segment = (UInt16)((startaddress & 0xFFFF0000) >> 16);
			this.Address = (UInt16)(startaddress & 0x0000FFFF);

			return true;
		}

		/// <summary>
		/// Trims Data to the part inside the range. For example, a block at 0x100–0x1FF masked by
		/// 0x180–0x2FF keeps 128 bytes starting at 0x180.
		/// </summary>
		public Boolean Mask(AbsoluteAddressRange other)
		{
			if (other == null)
				return false;

			DataBlockAddressCompare dbc = this.CompareAddress(other);
			if (dbc == DataBlockAddressCompare.After || dbc == DataBlockAddressCompare.Before || dbc == DataBlockAddressCompare.Invalid)
				return false;

			UInt32 startaddress = this.AbsoluteAddress;
			UInt32 endaddress = this.AbsoluteEndAddress;

			if (other.StartAddress > startaddress)
				startaddress = other.StartAddress;

			if (other.EndAddress < endaddress)
				endaddress = other.EndAddress;

			// The contiguous cases pass the check above but share no bytes, which leaves the end
			// below the start; they return false with the block unchanged.
			if (endaddress < startaddress)
				return false;

			UInt32 totallength = endaddress - startaddress + 1;
			byte[] data = new byte[totallength];

			UInt32 offset = (startaddress - this.AbsoluteAddress);
			UInt32 end = totallength - 1;
			for (UInt32 i = 0; i <= end; i++)
				data[i] = this.Data[i + offset];

			this.Data = data;
			this.Segment = (UInt16)((startaddress & 0xFFFF0000) >> 16);
			this.Address = (UInt16)(startaddress & 0x0000FFFF);

			return true;
		}

		/// <summary>
		/// Returns false without copying when either slice would run past its array; an nbytes of
		/// zero copies nothing and returns true.
		/// </summary>
		public Boolean CopyData(byte[] target, UInt32 nbytes, UInt32 sourceoffset, UInt32 targetoffset)
		{
			if (this.Data == null || target == null)
				return false;
			if ((sourceoffset + nbytes) > this.Data.Length || (targetoffset + nbytes) > target.Length)
				return false;

			for (UInt32 i = 0; i < nbytes; i++)
			{
				target[targetoffset + i] = this.Data[sourceoffset + i];
			}

			return true;
		}

		/// <summary>
		/// The addition is done in 64-bit, so a negative result clamps to 0 instead of wrapping.
		/// For example, absolute 0x00010000 offset by -16 gives segment 0, address 0xFFF0.
		/// </summary>
		public void Offset(Int32 offset)
		{
			Int64 addrbytes = this.AbsoluteAddress + offset;
			if (addrbytes < 0)
				addrbytes = 0;

			UInt32 seg = (UInt32)(addrbytes / 65536);
			UInt32 addr = (UInt32)(addrbytes % 65536);

			this.Segment = (UInt16)seg;
			this.Address = (UInt16)addr;
		}
		#endregion Methods
	}
}
