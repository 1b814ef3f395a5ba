using System;
using System.IO;

namespace EldaRix.Document.CodeObject.IEEE695
{
	/// <summary>
	/// A debugging symbol assembled from one or more records that share a key index; its line,
	/// column and address may arrive in separate records and are combined by MergeWith.
	/// </summary>
	public 
	class IEEE695Symbol : IEEE695Element
	{
		public uint KeyIndex { get; protected set; }

		/// <summary>
		/// Indicates type of symbol.
		/// </summary>
		public IEEE695SymbolType SymbolType { get; set; }

		public int? LineNumber { get; protected set; }
		public int? ColumnNumber { get; protected set; }
		public System.UInt32? Address { get; protected set; }

		public 
		IEEE695Symbol(IEEE695Element parent, IEEE695SymbolType type)
			: base(parent)
		{
			this.SymbolType = type;
		}

		/// <summary>
		/// Used for merging symbols from ATN/ASN/NN records.
		/// IE, source line and line number will be in different records in Cosmic66.
		/// </summary>
		/// <param name="other"></param>
		public void MergeWith(IEEE695Symbol other)
		{
			if (other == null)
				return;

			// Only records describing the same key may be merged; a mismatch is treated as a
			// corrupt file rather than ignored.
			if (other.KeyIndex != KeyIndex)
			{
				throw new ReadException(ReadResult.SymbolMergeOnDifferentKeys);
			}

			// Values already set on this symbol win; the other symbol only fills in what is still
			// missing, so merge order decides which record takes precedence.
			if ((this.SymbolType == IEEE695SymbolType.Unsupported) && (other.SymbolType != IEEE695SymbolType.Unsupported))
				this.SymbolType = other.SymbolType;
			if (!this.LineNumber.HasValue && other.LineNumber.HasValue)
				this.LineNumber = other.LineNumber.Value;
			if (!this.ColumnNumber.HasValue && other.ColumnNumber.HasValue)
				this.ColumnNumber = other.ColumnNumber.Value;
			if (!this.Address.HasValue && other.Address.HasValue)
				this.Address = other.Address.Value;
		}

		/// <summary>
		/// This function does not check the record type, so supplied only
		/// to test the symbol name.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadFromNNRecord(BinaryReader reader)
		{
			// Only the key index and name are read; the symbol type is left as the caller set it.
			KeyIndex = readvarnumeric<System.UInt32>(reader);
			this.Name = readidstring(reader);
		}

		public void ReadFromDebugInfoATNRecord(BinaryReader reader)
		{
			byte marker_id = readbyte(reader);
			if (marker_id != 0xCE)
			{
				throw new ReadException(ReadResult.InvalidMarker);
			}

			KeyIndex = readvarnumeric<System.UInt32>(reader);
			uint type_index = readvarnumeric<UInt32>(reader);
			// The attribute kind decides how many further numbers follow, so every kind must
			// consume exactly its fields or the rest of the record stream goes out of step.
			byte blocktype = readvarnumeric<byte>(reader);
			
			switch (blocktype)
			{
				case 1: // local variable
					type_index = readvarnumeric<UInt32>(reader); // block #
					break;
				case 2: // external variable
					type_index = readvarnumeric<UInt32>(reader); // block # of where defined
					break;
				case 4: // global variable
					type_index = readvarnumeric<UInt32>(reader); // always 255
					break;
				// Only this kind sets LineNumber, which the module uses to decide whether to wait
				// for an address record.
				case 7: // line number
					LineNumber = readvarnumeric<int>(reader);
					ColumnNumber = readvarnumeric<int>(reader);
					break;
				case 9: // source file index
					type_index = readvarnumeric<UInt32>(reader);
					break;
				case 64: // type
					type_index = readvarnumeric<UInt32>(reader);
					UInt32 size = readvarnumeric<UInt32>(reader);
					break;
				// These kinds carry no further fields here, so nothing more is read.
				case 3:
				case 5:
				case 8:
					break;
				// An unknown kind cannot be skipped because its length is not known, so reading
				// stops.
				default:
					throw new ReadException(ReadResult.UnsupportedSymbolAttribute);
			}
		}
		public void ReadFromASNRecordAsAddress(BinaryReader reader)
		{
			byte marker_id = readbyte(reader);
			if (marker_id != 0xCE)
			{
				throw new ReadException(ReadResult.InvalidMarker);
			}

			this.KeyIndex = readvarnumeric<System.UInt32>(reader);
			// Only the key index and address are taken; the record is expected to follow the
			// line-number record it completes.
			this.Address = readvarnumeric<UInt32>(reader);
		}

		public override void Dump(StreamWriter writer)
		{
			if (writer == null)
				return;

			switch (SymbolType)
			{
				case IEEE695SymbolType.LineOfCode:
					// Assumes line, column and address are all set; a line-of-code symbol missing
					// any of them throws here.
					writer.WriteLine("LOC[{0:X}] ({1}, {2}) Addr {3:X08}h", this.KeyIndex, this.LineNumber.Value, this.ColumnNumber.Value, this.Address.Value);
					break;
				default:
					return;
			}
		}
	}
}
