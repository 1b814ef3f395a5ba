using System;
using EldaRix.Collections;

namespace EldaRix.Document.CodeObject.IEEE695
{
	public 
	class IEEE695ObjectFile : IEEE695Element
	{
		protected uint m_adextensionoffset;
		protected uint m_enviromentoffset;
		protected uint m_sectionoffset;
		protected uint m_externaloffset;
		protected uint m_debuginfooffset;
		protected uint m_dataoffset;
		protected uint m_traileroffset;
		protected uint m_moduleendoffset;

		protected System.Collections.Generic.Dictionary<uint, IEEE695Module> m_modulemap;

		/// <summary>
		/// Path of the file that was read.
		/// </summary>
		public string Pathname { get; protected set; }
		/// <summary>
		/// Corresponds to CORE section name from COSMIC compiler options file.
		/// </summary>
		public string Processor { get; protected set; }
		/// <summary>
		/// Largest type size used in a data/code record (in bytes).
		/// </summary>
		public System.Int32 LargestTypeSize { get; protected set; }
		/// <summary>
		/// Indicates if documents processor is big or little endian.
		/// </summary>
		public bool IsBigEndian { get; protected set; }
		/// <summary>
		/// All the module (files) that produced the image.
		/// </summary>
		public KeyedList<string, IEEE695Module> Modules { get; protected set; }
		/// <summary>
		/// All the data that needs to get loaded into the processor to run this
		/// program.
		/// </summary>
		public System.Collections.Generic.LinkedList<IEEE695DataBlock> DataBlocks { get; protected set; }

		public 
		IEEE695ObjectFile()
			: base(null)
		{
			Modules = new KeyedList<string, IEEE695Module>(x => x.Name);
			DataBlocks = new System.Collections.Generic.LinkedList<IEEE695DataBlock>();

			m_modulemap = new System.Collections.Generic.Dictionary<uint, IEEE695Module>();
		}


		/// <summary>
		/// The header must be read first, since every later section is located by the offsets
		/// gathered here.
		/// </summary>
		protected void read_header(System.IO.BinaryReader reader)
		{
			// This will be the first byte of the file if format is supported.
			byte marker = readbyte(reader);
			if (marker != 0xE0)
			{
				throw new ReadException(ReadResult.InvalidSignature);
			}

			Processor = readidstring(reader);
			Name = readidstring(reader);

			marker = readbyte(reader);
			if (marker != 0xEC)
			{
				throw new ReadException(ReadResult.InvalidMarker);
			}

			// This is the MAU size, which is only supported if it is 8 bits.
			marker = readbyte(reader);
			if (marker != 8)
			{
				throw new ReadException(ReadResult.MAUSizeNoSupport);
			}

			// This is the largest MAU data type (in MAUs) used in the OBJECT file.
			marker = readbyte(reader);
			LargestTypeSize = marker;

			// Endianess of file (optional).
			marker = readbyte(reader);
			// The byte after the type size is either an endianness marker or already the first
			// offset entry; when absent, little endian is assumed.
			if (marker == 0xCC || marker == 0xCD)
			{
				IsBigEndian = (marker == 0xCD) ? true : false;
				marker = readbyte(reader);
			}
			else
			{
				IsBigEndian = false;
			}

			// Process the file name offsets from here.
			for (int i = 0; i < 8; ++i)
			{
				byte entryid;

				// The first offset entry may begin with the byte already consumed during the
				// endianness check, so it is passed in only for the first entry.
				uint offset = readfileoffset(reader, (i == 0) ? (byte?)marker : (byte?)null, out entryid);

				switch (entryid)
				{
					case 0: // anonymous definition section
						m_adextensionoffset = offset;
						break;
					case 1: // environment section
						m_enviromentoffset = offset;
						break;
					case 2: // section definition section
						m_sectionoffset = offset;
						break;
					case 3: // external definition section
						m_externaloffset = offset;
						break;
					case 4: // debugging information section
						m_debuginfooffset = offset;
						break;
					case 5: // data and code
						m_dataoffset = offset;
						break;
					case 6: // trailer
						m_traileroffset = offset;
						break;
					case 7: // bind/module section
						m_moduleendoffset = offset;
						break;
					default:
						// Each of the eight entries must carry an id from 0 to 7; a duplicate id
						// overwrites the earlier offset.
						throw new ReadException(ReadResult.UnknownFileOffset);
				}
			}
		}

		private
		void read_debuginfo(System.IO.BinaryReader reader)
		{
			byte marker;
			uint offset = m_debuginfooffset;

			// Move to where the debugging information resides.
			seekto(reader, offset);

			// Each data set is skipped by its declared length rather than by what was parsed, so
			// unknown kinds are passed over.
			do
			{
				marker = readbyte(reader);
				if (marker == 0xF8) // DUF data sets
				{
					byte kind = readbyte(reader);
					uint blocklen = readvarnumeric<uint>(reader);
					switch (kind)
					{
						case 0x05: // Module setup block
							{
								var m = new IEEE695Module(this);
								m.ReadFromBlockType5(reader, 0);
								Modules.Add(m);
								break;
							}
						default:
							break;
					}

					// The length is added to the set's start offset, so it is taken to be measured
					// from there; reading ends at the first byte that is not a data set marker.
					offset += blocklen;
					seekto(reader, offset);
				}
			}
			while (marker == 0xF8);
		}

		private
		void read_datapart(System.IO.BinaryReader reader)
		{
			// Move to the start of the data section.
			uint offset = this.m_dataoffset;
			seekto(reader, offset);

			uint section = 0;
			uint address = 0;

			// Data records are merged into the current block while they stay contiguous; a gap or
			// section change starts a new block.
			IEEE695DataBlock block = null;

			bool cont;
			do
			{
				cont = false;
				var marker = readbyte(reader);
				// Any marker not listed leaves the continue flag false and ends the data section
				// without error.
				switch (marker)
				{
					case 0xE5: // MODULE BEGIN
						section = readvarnumeric<uint>(reader);
						cont = true;
						break;
					case 0xE2: // Set C-File Address Info
						var b = readbyte(reader);
						switch (b)
						{
							case 0xD0: // SECTION OFFSET
								section = readvarnumeric<uint>(reader);
								address = readvarnumeric<uint>(reader);
								cont = true;
								break;
							case 0xD7: // OBJECT OFFSET
								var obj_req_id = readvarnumeric<uint>(reader); // Allocation Request ID.
								var obj_offset = readvarnumeric<uint>(reader); // Addr. Offset in Alloc. Space
								// Object-relative addressing is not handled, so reading fails
								// rather than placing data at a wrong address.
								throw new ReadException(ReadResult.DataFeatureNotSupported);
						}
						break;
					case 0xED: // CODE/DATA-BLOCK (with offset)
						uint datalen = readvarnumeric<uint>(reader);
						// Rejects a length larger than the bytes left, so a corrupt length cannot
						// force a huge allocation.
						if (reader.BaseStream.CanSeek && datalen > reader.BaseStream.Length - reader.BaseStream.Position)
						{
							throw new ReadException(ReadResult.InvalidMarker);
						}
						var data = new byte[datalen];

						for (uint i = 0; i < datalen; ++i)
						{
							data[i] = readbyte(reader);
						}

						// Create a block if there are none started.
						if (block == null)
						{
							block = new IEEE695DataBlock(this, section, address);
							this.DataBlocks.AddLast(block);
						}

						if (!block.AddData(section, address, data))
						{
							// Current block was not continuous with preceding data, so start
							// a new block.
							block = new IEEE695DataBlock(this, section, address);
							this.DataBlocks.AddLast(block);
							block.AddData(section, address, data);
						}

						// The address advances past the block so the next data record is
						// contiguous unless an address record moves it.
						address += datalen;
						cont = true;
						break;
					case 0xE3: // PATCH
						var reqid = readvarnumeric<uint>(reader); // Allocation request ID
						var offs = readvarnumeric<uint>(reader); // Address Offset in Block
						var size = readvarnumeric<uint>(reader); // Size of Allocation Block
						throw new ReadException(ReadResult.DataFeatureNotSupported);
					case 0xE4: // asn
						b = readbyte(reader);
						// The extended record's bytes are consumed before failing, but the failure
						// aborts the read anyway.
						if (b >= 0x00 && b < 0x7F) // ASN Extended
						{
							for (byte i = 0; i < b; ++i)
							{
								readbyte(reader);
							}
							throw new ReadException(ReadResult.DataFeatureNotSupported);
						}
						else if ((b >= 0xC0) && (b <= 0xDA)) // ASN Short
						{
							reqid = readvarnumeric<uint>(reader);
							throw new ReadException(ReadResult.DataFeatureNotSupported);
						}
						else
						{
							// Long ASN Record
							switch (b)
							{
								case 0xBA: // DECLARE SECTION ADDRESS
								case 0xBC: // ALLOCATE SECTION ADDRESS
								case 0xBE: // ALLOCATE (OBJECT)
									reqid = readvarnumeric<uint>(reader);
									var size2 = readvarnumeric<uint>(reader);
									var offs2 = readvarnumeric<uint>(reader);
									throw new ReadException(ReadResult.DataFeatureNotSupported);
								default:
									throw new ReadException(ReadResult.InvalidMarker);
							}
						}
					case 0xFA: // FIXUP
						var fulen = readvarnumeric<uint>(reader);
						throw new ReadException(ReadResult.DataFeatureNotSupported);
					case 0xF7: // FIXUPP ARITHMETIC
						var fulen2 = readvarnumeric<uint>(reader);
						throw new ReadException(ReadResult.DataFeatureNotSupported);
				}
			}
			while (cont);
			
		}

		/// <summary>
		/// Maps each line-of-code symbol's exact address to its module; assumes every such symbol
		/// has an address.
		/// </summary>
		protected
		void createmodulemap()
		{
			// Create a data structure to speed up finding out which module an address
			// belongs to.
			m_modulemap = new System.Collections.Generic.Dictionary<uint, IEEE695Module>();

			foreach (var m in Modules)
			{
				foreach (var s in m.Symbols)
				{
					if (s.SymbolType == IEEE695SymbolType.LineOfCode)
					{
						// When two modules share an address, the module read last owns it.
						m_modulemap[s.Address.Value] = m;
					}
				}
			}
		}

		public
		ReadResult Read(string pathname)
		{
			System.IO.BinaryReader reader = null;
			try
			{
				reader = new System.IO.BinaryReader(System.IO.File.OpenRead(pathname));
			}
			catch
			{
				return ReadResult.FileNotOpened;
			}

			this.Pathname = pathname;

			// Steps must run in this order: the header supplies the offsets the other readers seek
			// to, and the module map needs the parsed symbols.
			try
			{
				this.read_header(reader);
				this.read_debuginfo(reader);
				this.read_datapart(reader);
				this.createmodulemap();
			}
			catch (ReadException x)
			{
				reader.Close();

				return x.Result;
			}

			reader.Close();

			return ReadResult.Success;
		}

		public override void Dump(System.IO.StreamWriter writer)
		{
			if (writer == null)
				return;
			
			writer.WriteLine("====================================================================");
			writer.WriteLine("--------------------------------------------------------------------");
			writer.WriteLine("");
			writer.WriteLine("\t\tPROJECT: {0}", this.Name);
			writer.WriteLine("\t\tCPU CORE: {0}", this.Processor);
			writer.WriteLine("");
			writer.WriteLine("--------------------------------------------------------------------");
			writer.WriteLine("====================================================================");
			writer.WriteLine("");
			writer.WriteLine("");

			foreach (var m in this.Modules)
			{
				m.Dump(writer);
			}
		}

		/// <summary>
		/// This is just provided as a convenience.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public IEEE695Module GetModuleFromName(string name)
		{
			if (name == null)
				return null;

			// Normalised the same way module names are stored when read.
			name = name.ToUpperInvariant().Trim();

			return this.Modules[name];
		}

		/// <summary>
		/// Returns address of first mapped code to a line number.
		/// </summary>
		/// <param name="modulename">Name of module and line number is concerned with.</param>
		/// <param name="nline">Line number to find address of code for.</param>
		/// <returns></returns>
		public uint GetAddressOfSourceLine(string modulename, int nline)
		{
			var m = GetModuleFromName(modulename);
			if (m == null)
				return 0;

			return m.GetAddressOfSourceLine(nline);
		}

		/// <summary>
		/// Given the address of a piece of code running on a device, this function
		/// will determine which module within the project produced the code, and what
		/// line number in the module produced it.  If the address is between mapped
		/// addresses, then it will be interpolated.
		/// </summary>
		/// <param name="address">Code address to get module and line for.</param>
		/// <param name="linenumber">Output parameter indicating line within module that corresponds to given address.</param>
		/// <param name="exacthit">Output parameter indicating if address in module was an exact line code hit.</param>
		/// <returns>IEEE695 Module corresponding to address or NULL if symbolic mapping is missing for the address.</returns>
		public IEEE695Module GetModuleFromAddress(uint address, out int linenumber, out bool exacthit)
		{
			exacthit = false;
			linenumber = -1;

			// An exact address goes straight to its module; otherwise every module is tried in
			// order and the first with an enclosing range wins.
			if (m_modulemap.ContainsKey(address))
			{
				var M = m_modulemap[address];

				linenumber = M.GetSourceLineFromAddress(address, out exacthit);
				return M;
			}
			else
			{
				foreach (var m in this.Modules)
				{
					linenumber = m.GetSourceLineFromAddress(address, out exacthit);
					if (linenumber >= 0)
					{
						return m;
					}
				}
			}

			return null;
		}


		public TextFile.IntelHex.IntelHexDocument GetCodeBuffer()
		{
			var doc = new TextFile.IntelHex.IntelHexDocument();
			foreach (var block in this.DataBlocks)
			{
				// Each contiguous block becomes one run at its start address.
				doc.AddData(block.Data, block.StartAddress);
			}

			return doc;
		}
	}
}
