/*
 * Drives an on-chip debug target through the static MCDI interface on behalf of a test procedure.
 * It connects to the target, loads IEEE-695 object files into a keyed list, programs XC2000 flash
 * page by page from Intel hex data, reads and writes target memory, and manages source-line
 * breakpoints. Object files loaded by LoadObjectFile feed both WriteXC2000CodeFromObjectFile and
 * SetCodeBreakpoint, so they must be loaded before either is used. MCDI holds the connection
 * itself; this class keeps only the device index, the loaded object files and local records of
 * breakpoints, each holding the numeric id MCDI returned so it can be cleared later.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using EldaRix.Collections;
using EldaRix.TextFile.IntelHex;
using EldaRix.IO.Debug;
using EldaRix.Document.CodeObject.IEEE695;

using EldaRix.Test;

namespace EldaRix.Test.Equipment
{
    public class TestDebugTarget : TestEquipment
    {
        #region Construction/Destruction

        /// <summary>
        /// Receives the SetProgress calls made during flash erase and write operations; the
        /// constructor guarantees it is not null.
        /// </summary>
        public TestProcedure Owner { get; protected set; }

        public int DeviceIndex { get; protected set; }

        public KeyedList<IEEE695ObjectFile> ObjectFiles { get; protected set; }

        public KeyedList<CodeBreakpoint> CodeBreakpoints { get; protected set; }

        /// <summary>
        /// Throws TestAbortException when procedure is null, because every flash erase and write
        /// reports progress through Owner.
        /// </summary>
        public TestDebugTarget(string key, TestProcedure procedure, bool oninit)
            : base(key, oninit)
        {
            if (procedure == null)
            {
                throw new TestAbortException("Must supply procedure for progress.");
            }
            Owner = procedure;

            ObjectFiles = new KeyedList<IEEE695ObjectFile>();
            CodeBreakpoints = new KeyedList<CodeBreakpoint>();
        }
        #endregion

        #region Target Methods

        /// <summary>
        /// Stores ndevice as DeviceIndex whatever result MCDI.InitializeLocal returns, so callers
        /// must check the returned result before relying on the connection.
        /// </summary>
        public MCDI.Result Open(string library, string server, int ndevice)
        {
            MCDI.Result r = MCDI.InitializeLocal(library, server, ndevice);
            DeviceIndex = ndevice;
            return r;
        }

        /// <summary>
        /// Returns null when the file does not read successfully. If a file with the key of the one
        /// just read is already loaded, the stored file is returned and the new one is dropped, so
        /// overridekey is not applied then; the duplicate check uses the file's own key, before any
        /// override.
        /// </summary>
        public IEEE695ObjectFile LoadObjectFile(string pathname, string overridekey)
        {
            IEEE695ObjectFile obj = new IEEE695ObjectFile();
            if (obj.Read(pathname) == IEEE695ObjectFile.ReadResult.Success)
            {
                
                if (ObjectFiles.ContainsKey(obj.Key))
                {
                    return ObjectFiles[obj.Key];
                }

                if (overridekey != null)
                {
                    obj.Key = overridekey;
                }

                ObjectFiles.Add(obj);
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Releases the MCDI connection; the loaded object files and breakpoint records stay in
        /// their lists.
        /// </summary>
        public override void Close()
        {
            MCDI.UnInitialize();
        }

        public void ResetTarget(bool halt)
        {
            MCDI.ResetTarget(halt);
        }

        public void RunTarget()
        {
            MCDI.RunTarget();
        }

        public void StopTarget()
        {
            MCDI.StopTarget();
        }
        
        /// <summary>
        /// Reports progress 0 and then 1 out of a total of 1 around the erase, and returns the MCDI
        /// success flag unchanged.
        /// </summary>
        public bool EraseXC2000Sector(uint flashbaseaddr, uint sectoraddr)
        {
            Owner.SetProgress(string.Format("Erasing XC2000 Sector {0:X08}", sectoraddr), 1.0, 0.0);
            bool b = MCDI.EraseXC2000FlashSector(flashbaseaddr, sectoraddr);
            Owner.SetProgress(string.Format("Erasing XC2000 Sector {0:X08}", sectoraddr), 1.0, 1.0);
            return b;
        }

        /// <summary>
        /// Same progress pattern as the sector erase, applied to a single page.
        /// </summary>
        public bool EraseXC2000Page(uint flashbaseaddr, uint pageaddr)
        {
            Owner.SetProgress(string.Format("Erasing XC2000 Page {0:X08}", pageaddr), 1.0, 0.0);
            bool b = MCDI.EraseXC2000FlashPage(flashbaseaddr, pageaddr);
            Owner.SetProgress(string.Format("Erasing XC2000 Page {0:X08}", pageaddr), 1.0, 1.0);
            return b;
        }

        /// <summary>
        /// Programs flash in 128-byte (0x80) pages across the hex document's address span. Returns
        /// false for a null document or at the first failed page write, which leaves earlier pages
        /// already written.
        /// </summary>
        public bool WriteXC2000CodeFromHexFile(IntelHexDocument hex, bool erase, bool verify)
        {
            if (hex == null)
            {
                return false;
            }

            // Both ends are rounded down to a page boundary. A minimum of 0xC00010 and a maximum
            // of 0xC001FF give rstart 0xC00000 and rend 0xC00180, so the loop visits four pages
            // while tsteps is 3.
            uint rstart = hex.GetMinimumAddress() & 0xFFFFFF80;
            uint rend = hex.GetMaximumAddress() & 0xFFFFFF80;

            uint tsteps = ((rend - rstart) / 0x80);
            uint n = 0;
            Owner.SetProgress("Writing Code To Debug Target...", tsteps, 0.0);

            // Write in pages...
            for (uint addr = rstart; addr <= rend; addr += 0x80)
            {
                // Picks the sector base for the page from 0x40000-wide bands. For example, addr
                // 0xC45000 yields 0xC40000, anything from 0xCC0000 up yields 0xCC0000, and
                // anything below 0xC40000 yields 0xC00000.
                uint sectoraddr = 0xC00000;
                if (addr >= 0xC40000)
                {
                    sectoraddr = 0xC40000;
                }
                if (addr >= 0xC80000)
                {
                    sectoraddr = 0xC80000;
                }
                if (addr >= 0xCC0000)
                {
                    sectoraddr = 0xCC0000;
                }

                // A null block is skipped without a write, but the page still counts toward
                // progress.
                byte[] block = hex.GetPageAlignedBlock(0x80, addr);
                if (block != null)
                {
                    if (!MCDI.WriteXC2000FlashPage(sectoraddr, addr, block, erase, verify))
                    {
                        return false;
                    }
                }

                n += 1;
                Owner.SetProgress(string.Format("Writing Code To Debug Target {0:X08}h...", addr), tsteps, n);
            }

            return true;
        }

        /// <summary>
        /// Imports the whole file with no address range; any result other than Complete returns
        /// false before the target is touched.
        /// </summary>
        public bool WriteXC2000CodeFromHexFile(string pathname, bool erase, bool verify)
        {
            IntelHexDocument hex = new IntelHexDocument();
            if (hex.Import(pathname, (AbsoluteAddressRange)null, false, 0) != IntelHexReadResult.Complete)
            {
                return false;
            }

            return WriteXC2000CodeFromHexFile(hex, erase, verify);
        }

        /// <summary>
        /// A null or empty key selects the first loaded object file; any other key is looked up in
        /// ObjectFiles.
        /// </summary>
        protected IEEE695ObjectFile getobjectfile(string key)
        {
            IEEE695ObjectFile obj;
            if (string.IsNullOrEmpty(key))
            {
                obj = ObjectFiles.First.Value;
            }
            else
            {
                obj = ObjectFiles.Get(key);
            }
            return obj;
        }

        public bool WriteXC2000CodeFromObjectFile(string key, bool erase, bool verify)
        {
            if (ObjectFiles.Count == 0)
            {
                return false;
            }

            IEEE695ObjectFile obj = getobjectfile(key);  
            if (obj == null)
            {
                return false;
            }

            // Turns the object file's code into an Intel hex document so it goes through the same
            // page-writing path as a hex file.
            IntelHexDocument hex = obj.GetCodeBuffer();
            if (hex == null)
            {
                return false;
            }

            return WriteXC2000CodeFromHexFile(hex, erase, verify);
        }

        /// <summary>
        /// The out value is set to zero first, so it is defined even when the MCDI read fails; the
        /// 16- and 32-bit reads do the same.
        /// </summary>
        public bool ReadByte(uint address, out byte v)
        {
            v = 0;
            return MCDI.ReadByte(address, ref v);
        }

        public bool Read16BitData(uint address, out ushort v)
        {
            v = 0;
            return MCDI.Read16BitData(address, ref v);
        }

        public bool Read32BitData(uint address, out uint v)
        {
            v = 0;
            return MCDI.Read32BitData(address, ref v);
        }

        /// <summary>
        /// Reads exactly maxbytes from the target and turns each byte into one char. With
        /// includezeros false it stops at the first zero byte, so bytes A, B, 0, C give "AB"; with
        /// true they give all four characters. Returns null if the block read fails.
        /// </summary>
        public string ReadASCII(uint address, int maxbytes, bool includezeros)
        {
            StringBuilder sb = new StringBuilder();
            byte[] block = ReadBlock(address, maxbytes);
            if (block == null)
            {
                return null;
            }

            for (int n = 0; n < maxbytes; n++)
            {
                if (block[n] == 0 && !includezeros)
                {
                    break;
                }
                sb.Append((char)block[n]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Allocates nbytes and returns null, not a partly filled array, when MCDI reports failure.
        /// </summary>
        public byte[] ReadBlock(uint address, int nbytes)
        {
            byte[] data = new byte[nbytes];
            if (!MCDI.ReadBlock(address, nbytes, data))
            {
                return null;
            }

            return data;
        }

        public bool WriteByte(uint address, byte v)
        {
            return MCDI.WriteByte(address, v);
        }

        public bool Write16BitData(uint address, ushort v)
        {
            return MCDI.Write16BitData(address, v);
        }

        public bool Write32BitData(uint address, uint v)
        {
            return MCDI.Write32BitData(address, v);
        }

        /// <summary>
        /// Copies at most maxbytes characters, each cast to a byte so only its low eight bits are
        /// kept, and writes only the copied count. For example, "HELLO" with maxbytes 3 writes the
        /// three bytes of "HEL". With includezeros false a NUL character ends the copy, and no
        /// terminator is appended.
        /// </summary>
        public bool WriteASCII(uint address, int maxbytes, bool includezeros, string v)
        {
            if (v == null)
            {
                return false;
            }

            byte[] block = new byte[maxbytes];

            int n;
            int nchars = 0;
            for (n = 0; n < v.Length && n < maxbytes; n++)
            {
                if (v[n] == '\0' && !includezeros)
                {
                    break;
                }
                block[n] = (byte)v[n];
                nchars += 1;
            }

            return WriteBlock(address, nchars, block);
        }

        /// <summary>
        /// Null data returns false before MCDI is called; nbytes is passed to MCDI as given.
        /// </summary>
        public bool WriteBlock(uint address, int nbytes, byte[] data)
        {
            if (data == null)
            {
                return false;
            }

            return MCDI.WriteBlock(address, nbytes, data);
        }

        #endregion

        #region Code Breakpoints

        /// <summary>
        /// Local record of a breakpoint placed on the target, keyed by a caller-chosen name and
        /// holding the MCDI id needed to clear it.
        /// </summary>
        public class CodeBreakpoint : IStringKeyedObject
        {
            protected string m_key;
            public string Key
            {
                get { return m_key; }
                // Raises KeyChanged with the previous key only when the value actually changes, so
                // assigning the same key raises nothing.
                set
                {
                    string s = m_key;
                    m_key = value;
                    if (s != m_key)
                    {
                        if (KeyChanged != null)
                        {
                            KeyChanged(s);
                        }
                    }
                }
            }

            public event IStringKeyedObjectKeyChangeHandler KeyChanged;

            public uint Id { get; protected set; }

            public IEEE695ObjectFile ObjectFile { get; protected set; }

            public IEEE695Module Module { get; protected set; }

            public int LineNumber { get; protected set; }

            public uint Address { get; protected set; }

            public CodeBreakpoint()
            {
            }

            /// <summary>
            /// Throws ArgumentNullException when the key is null or empty, or when the object file
            /// or module is null.
            /// </summary>
            public CodeBreakpoint(string key, uint id, IEEE695ObjectFile objectfile, IEEE695Module module, int nline, uint addr)
            {
                if (string.IsNullOrEmpty(key) || objectfile == null || module == null)
                {
                    throw new ArgumentNullException("Breakpoint key cannot be empty.");
                }

                Key = key;
                Id = id;
                ObjectFile = objectfile;
                Module = module;
                LineNumber = nline;
                Address = addr;
            }
        }

        /// <summary>
        /// Resolves objkey, the module name and the source line to an address and places a target
        /// breakpoint there, returning null at the first step that fails. An existing breakpoint
        /// with the same key is returned unchanged, even if the other arguments differ.
        /// </summary>
        public CodeBreakpoint SetCodeBreakpoint(string objkey, string module, int nline, string keybreak)
        {
            if (string.IsNullOrEmpty(keybreak))
            {
                return null;
            }
            
            if (CodeBreakpoints.ContainsKey(keybreak))
            {
                return CodeBreakpoints[keybreak];
            }

            IEEE695ObjectFile objfil = getobjectfile(objkey);
            if (objfil == null)
            {
                return null;
            }

            IEEE695Module md = objfil.GetModuleFromName(module);
            if (md == null)
            {
                return null;
            }

            uint addr = md.GetAddressOfSourceLine(nline);
            // Address 0 is taken to mean the line has no code address.
            if (addr == 0U)
            {
                return null;
            }

            uint bpid = MCDI.SetTargetBreakPoint(addr);
            // A return of uint.MaxValue from MCDI means the breakpoint could not be set.
            if (bpid == uint.MaxValue)
            {
                return null;
            }

            CodeBreakpoint bp = new CodeBreakpoint(keybreak, bpid, objfil, md, nline, addr);
            CodeBreakpoints.AddLast(bp);
            return bp;
        }

        /// <summary>
        /// An unknown key returns false without calling MCDI; otherwise the breakpoint is cleared
        /// on the target by its id before the local record is removed.
        /// </summary>
        public bool RemoveCodeBreakpoint(string keybreak)
        {
            if (!CodeBreakpoints.ContainsKey(keybreak))
            {
                return false;
            }

            CodeBreakpoint bp = CodeBreakpoints[keybreak];
            MCDI.ClearTargetBreakPoint(bp.Id);
            CodeBreakpoints.Remove(bp);

            return true;
        }

        /// <summary>
        /// Clears every target breakpoint, then replaces the list with a new empty instance instead
        /// of emptying the existing one.
        /// </summary>
        public void RemoveAllCodeBreakpoints()
        {
            MCDI.ClearAllTargetBreakPoints();
            CodeBreakpoints = new KeyedList<CodeBreakpoint>();
        }

        /// <summary>
        /// An unknown key returns false at once. Otherwise it polls about every millisecond until
        /// the target stops or timeout milliseconds pass. It succeeds only if the target has
        /// stopped with the instruction pointer at this breakpoint's address; a target still
        /// running, or halted elsewhere, gives false.
        /// </summary>
        public bool WaitForBreakpoint(string keybreak, int timeout)
        {
            if (!CodeBreakpoints.ContainsKey(keybreak))
            {
                return false;
            }

            CodeBreakpoint bp = CodeBreakpoints[keybreak];

            DateTime tnow = DateTime.Now;
            while (MCDI.IsTargetRunning() && (DateTime.Now - tnow).TotalMilliseconds <= timeout)
            {
                Thread.Sleep(1);
            }

            if (MCDI.IsTargetRunning())
            {
                return false;
            }

            uint ip = MCDI.GetInstructionPointer();
            if (ip != bp.Address)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
