/*
 * Holds an inclusive 32-bit address range and rejects an end below its start; Length counts both
 * ends, so equal start and end give 1.
 */
namespace EldaRix.TextFile.IntelHex
{
	using System;

	public class AbsoluteAddressRange
	{
		#region Properties

		public readonly UInt32 StartAddress;
		public readonly UInt32 EndAddress;

		public UInt32 Length { get { return this.EndAddress - this.StartAddress + 1; } }

		#endregion Properties

		public AbsoluteAddressRange(UInt32 start, UInt32 end)
		{
			if (end < start)
				throw new Exception("Attempt to construct AbsoluteAddressRange with invalid addresses.");

			this.StartAddress = start;
			this.EndAddress = end;
		}
	}
}
