/*
 * Reads a module setup block into a module that holds a name, an optional compile time, nested
 * included modules and line-of-code symbols, then answers line-to-address and address-to-line
 * queries. ReadFromBlockType5 dispatches on one marker byte per record until 0xF9. A 0xF1 record
 * that carries a line number is held until the next 0xE2 record supplies its address. The two are
 * then merged, appended to Symbols and entered in both AddressMap and LineMap. Nested 0xF8 blocks
 * are read recursively into Modules, and Dump and DumpAsInclude write a text report of the tree.
 */
using System;

namespace EldaRix.Document.CodeObject.IEEE695
{
	public 
	class IEEE695Module : IEEE695Element
	{
		/// <summary>
		/// Cache for ParentObjectFile, filled on the first successful lookup and never cleared.
		/// </summary>
		IEEE695ObjectFile m_parentobjectfile = null;

		/// <summary>
		/// Stores any local modules, along with their names (Will be .../...)
		/// </summary>
		public System.Collections.Generic.Dictionary<string, IEEE695Module> Modules { get; protected set; }
		/// <summary>
		/// All debugging symbols that can be used for mapping program locations to
		/// source code lines.
		/// </summary>
		public System.Collections.Generic.LinkedList<IEEE695Symbol> Symbols { get; protected set; }
		/// <summary>
		/// Date and time that the source code was compiled.
		/// </summary>
		public System.Nullable<System.DateTime> DateTime { get; protected set; }
		/// <summary>
		/// Mapping between address in code and symbol.
		/// </summary>
		public System.Collections.Generic.Dictionary<System.UInt32, Int32> AddressMap { get; protected set; }
		/// <summary>
		/// Mapping from line number to address in code.
		/// </summary>
		public System.Collections.Generic.Dictionary<Int32, System.UInt32> LineMap { get; protected set; }

		/// <summary>
		/// Walks up the Parent chain to the nearest IEEE695ObjectFile and caches it; when no
		/// ancestor is one, null is returned without caching, so each later call walks the chain
		/// again.
		/// </summary>
		public IEEE695ObjectFile ParentObjectFile
		{
			get
			{
				if (m_parentobjectfile != null)
					return m_parentobjectfile;

				for (var p = Parent; p != null; p = p.Parent)
				{
					var q = p as IEEE695ObjectFile;
					if (q != null)
					{
						m_parentobjectfile = q;
						return q;
					}
				}

				return null;
			}
		}

		public 
		IEEE695Module(IEEE695Element parent)
			: base(parent)
		{
			Modules = new System.Collections.Generic.Dictionary<string, IEEE695Module>();
			Symbols = new System.Collections.Generic.LinkedList<IEEE695Symbol>();
			AddressMap = new System.Collections.Generic.Dictionary<UInt32, int>();
			LineMap = new System.Collections.Generic.Dictionary<int, UInt32>();
		}

		/// <summary>
		/// Returns 1st byte not part of time, and fills in 'DateTime'
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected byte readoptionaldatetime(System.IO.BinaryReader reader)
		{
			// Each field is present only while the next byte's high nibble is 0x8, and that byte
			// is handed to readvarnumeric to read the value; fields come in the order year, month,
			// day, hour, minute, second, and missing trailing ones default to month 1, day 1 and
			// time 00:00:00, e.g. year and month followed by 0xF1 give midnight on the 1st and
			// return 0xF1; out-of-range values make the DateTime constructor throw.
			byte marker = readbyte(reader);
			if ((marker & 0xF0) == 0x80)
			{
				int year = readvarnumeric<int>(reader, marker);
				marker = readbyte(reader);
				if ((marker & 0xF0) == 0x80)
				{
					int month = readvarnumeric<int>(reader, marker);
					marker = readbyte(reader);
					if ((marker & 0xF0) == 0x80)
					{
						int day = readvarnumeric<int>(reader, marker);
						marker = readbyte(reader);
						if ((marker & 0xF0) == 0x80)
						{
							int hour = readvarnumeric<int>(reader, marker);
							marker = readbyte(reader);
							if ((marker & 0xF0) == 0x80)
							{
								int minute = readvarnumeric<int>(reader, marker);
								marker = readbyte(reader);
								if ((marker & 0xF0) == 0x80)
								{
									int second = readvarnumeric<int>(reader, marker);
									this.DateTime = new System.DateTime(year, month, day, hour, minute, second);
									// With all six fields read, the byte after the seconds is the
									// next marker; every shorter branch returns the non-0x8x byte
									// it already read, and a first byte that isn't 0x8x leaves
									// DateTime unset.
									return readbyte(reader);
								}
								else
								{
									this.DateTime = new System.DateTime(year, month, day, hour, minute, 0);
									return marker;
								}
							}
							else
							{
								this.DateTime = new System.DateTime(year, month, day, hour, 0, 0);
								return marker;
							}
						}
						else
						{
							this.DateTime = new System.DateTime(year, month, day, 0, 0, 0);
							return marker;
						}
					}
					else
					{
						this.DateTime = new System.DateTime(year, month, 1, 0, 0, 0);
						return marker;
					}
				}
				else
				{
					this.DateTime = new System.DateTime(year, 1, 1, 0, 0, 0);
					return marker;
				}
			}
			else
			{
				return marker;
			}
		}

		public
		void ReadFromBlockType5(System.IO.BinaryReader reader, int nesting)
		{
			// Upper-cased and trimmed so that the object file's upper-casing name lookup can find
			// it.
			Name = readidstring(reader).ToUpperInvariant().Trim();

			// The byte after the optional timestamp is the first record marker.
			byte marker = readoptionaldatetime(reader);
			// ATN record still waiting for its address; an ATN record without a line number clears
			// it, so a following ASN record is read and dropped.
			IEEE695Symbol prev_atn = null;
			while (marker != 0xF9)
			{
				switch (marker)
				{
					case 0xF9: // end of modules
						break;
					case 0xF0: // module name
						{
							// The record is parsed only to consume its bytes; the symbol is not
							// kept.
							var s = new IEEE695Symbol(this, IEEE695SymbolType.LineOfCode);
							s.ReadFromNNRecord(reader);
						}
						break;
					case 0xF1: // debugging symbol
						{
							var s = new IEEE695Symbol(this, IEEE695SymbolType.LineOfCode);
							s.ReadFromDebugInfoATNRecord(reader);
							prev_atn = s;
							if (!prev_atn.LineNumber.HasValue)
								prev_atn = null;
						}
						break;
					case 0xE2: // debugging symbol
						{
							var s = new IEEE695Symbol(this, IEEE695SymbolType.LineOfCode);
							s.ReadFromASNRecordAsAddress(reader);
							if (prev_atn != null)
							{
								prev_atn.MergeWith(s);
								Symbols.AddLast(prev_atn);

								if (prev_atn.SymbolType == IEEE695SymbolType.LineOfCode && prev_atn.LineNumber.HasValue && prev_atn.Address.HasValue)
								{
									AddressMap[prev_atn.Address.Value] = prev_atn.LineNumber.Value;
									LineMap[prev_atn.LineNumber.Value] = prev_atn.Address.Value;
								}
								
								prev_atn = null;
							}
						}
						break;
					case 0xF8: // included modules
						{
							// Only kind 0x05 (another module setup block) is accepted here; the
							// nested read stops at its own 0xF9 and parsing then resumes in this
							// module.
							byte kind = readbyte(reader);
							if (kind != 0x05)
							{
								throw new ReadException(ReadResult.InvalidDebugBlockType);
							}
							uint fileoffset = readvarnumeric<uint>(reader);
							IEEE695Module submodule = new IEEE695Module(this);
							submodule.ReadFromBlockType5(reader, 0);
							// Keyed by name, so an included module with a repeated name replaces
							// the earlier one.
							Modules[submodule.Name] = submodule;
						}
						break;
					default:
						throw new ReadException(ReadResult.InvalidMarker);
				}
				marker = readbyte(reader);
			}
		}

		public override void Dump(System.IO.StreamWriter writer)
		{
			if (writer == null)
				return;
			
			writer.WriteLine("=================================");
			writer.WriteLine("---------------------------------");
			writer.WriteLine("");
			writer.WriteLine("\tMODULE: {0}", this.Name);
			writer.WriteLine("");
			writer.WriteLine("---------------------------------");
			writer.WriteLine("=================================");
			writer.WriteLine("");

			writer.WriteLine("-----------------------------");
			writer.WriteLine("INCLUDES:");
			writer.WriteLine("");

			// Prints the include tree starting at depth 0.
			DumpAsInclude(writer, 0);

			writer.WriteLine("-----------------------------");
			writer.WriteLine("");

			writer.WriteLine("-----------------------------");
			writer.WriteLine("LINES:");
			writer.WriteLine("");

			foreach (var e in Symbols)
			{
				// Symbol.Dump writes only LineOfCode entries.
				e.Dump(writer);
			}

			writer.WriteLine("");
			writer.WriteLine("-----------------------------");
			writer.WriteLine("");

			writer.WriteLine("");
			writer.WriteLine("");
		}

		/// <summary>
		/// Depth-first: each included module's name is written with one tab per nesting level,
		/// followed by its own includes at indent + 1.
		/// </summary>
		public void DumpAsInclude(System.IO.StreamWriter writer, int indent)
		{
			var modulelist = new System.Collections.Generic.List<IEEE695Module>(this.Modules.Values).ToArray();
			for (var i = 0; i < modulelist.Length; ++i)
			{
				for (var k = 0; k < indent; ++k)
				{
					writer.Write('\t');
				}

				writer.WriteLine(modulelist[i].Name);
				modulelist[i].DumpAsInclude(writer, indent + 1);
			}
		}

		/// <summary>
		/// Given a line number, this will return the address of the code that it
		/// maps to within this module.  If there is no mapping, then 0 is returned.
		/// </summary>
		/// <param name="nline"></param>
		/// <returns></returns>
		public uint GetAddressOfSourceLine(Int32 nline)
		{
			// If there is a direct mapping, then use it.
			if (this.LineMap.ContainsKey(nline))
				return this.LineMap[nline];

			return 0;
		}

		public Int32 GetSourceLineFromAddress(System.UInt32 address, out bool exacthit)
		{
			exacthit = false;

			if (this.AddressMap.ContainsKey(address))
			{
				exacthit = true;
				return this.AddressMap[address];
			}

			// Search for an interpolated mapping between code addresses.
			var pnode = this.Symbols.First;
			while (pnode != null)
			{
				if (pnode.Next != null)
				{
					if (pnode.Value.SymbolType == IEEE695SymbolType.LineOfCode && pnode.Next.Value.SymbolType == IEEE695SymbolType.LineOfCode)
					{
						if (pnode.Value.LineNumber.HasValue && pnode.Value.Address.HasValue && pnode.Next.Value.Address.HasValue)
						{
							if (address >= pnode.Value.Address.Value && address <= pnode.Next.Value.Address.Value)
							{
								// This is the match.
								return pnode.Value.LineNumber.Value;
							}
						}
					}
				}

				// Advance to new position.
				pnode = pnode.Next;
			}

			// -1 signals no mapping; exacthit is still false.
			return -1;
		}
	}
}
