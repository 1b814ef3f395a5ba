namespace EldaRix.Document.CodeObject.IEEE695
{
	/// <summary>
	/// A run of contiguous bytes in one section, built up from consecutive data records.
	/// </summary>
	public 
	class IEEE695DataBlock : IEEE695Element
	{
		/// <summary>
		/// Section in processor address space.
		/// </summary>
		public uint Section { get; protected set; }
		/// <summary>
		/// Starting address of block.
		/// </summary>
		public uint StartAddress { get; protected set; }
		/// <summary>
		/// Ending address of block.
		/// </summary>
		public uint EndAddress { get; protected set; }
		/// <summary>
		/// Size of block (in MAUs).
		/// </summary>
		public uint Size { get { return (uint)this.Data.Length; } }
		/// <summary>
		/// Actual data in block.
		/// </summary>
		public byte[] Data { get; protected set; }

		/// <summary>
		/// Creates a block with no data (size = 0).
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="section"></param>
		/// <param name="address"></param>
		public 
		IEEE695DataBlock(IEEE695Element parent, uint section, uint address)
			: base(parent)
		{
			this.Section = section;
			this.StartAddress = address;
			this.EndAddress = address;

			// Default to no data.
			this.Data = new byte[0];
		}

		/// <summary>
		/// Checks to determine if a new block with a given address and section should be
		/// considered as contiguous to THIS block, or if it represents a separate data block.
		/// </summary>
		/// <param name="section"></param>
		/// <param name="newstartaddress"></param>
		/// <returns></returns>
		public bool IsBlockContinuation(uint section, uint newstartaddress)
		{
			// An empty block accepts data only at its own start address; once it holds data, only
			// at the byte after its end.
			if (this.Size == 0)
			{
				if (newstartaddress == this.StartAddress && this.Section == section)
					return true;
			}
			else
			{
				// EndAddress is inclusive, e.g. start 0x100 with 4 bytes gives end 0x103, so the
				// next block must start at 0x104.
				if (newstartaddress == this.EndAddress + 1 && this.Section == section)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Assumes that block is continuous (IsBlockContinuation shows true)
		/// and extends block by suppled data.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="data"></param>
		public bool AddData(uint section, uint address, byte[] data)
		{
			if (data == null)
				return false;

			if (data.Length == 0)
				return false;

			// Rejected data leaves the block unchanged; the caller must start a new block.
			if (!IsBlockContinuation(section, address))
				return false;

			// Append data.
			this.Data = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(this.Data, data));
			// Adjust end address (inclusive) to the last byte now held.
			this.EndAddress = this.StartAddress + this.Size - 1;

			return true;
		}
	}
}
