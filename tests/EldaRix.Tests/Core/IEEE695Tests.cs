/*
 * Builds an IEEE-695 object file in memory, writes it to a temp file and checks what
 * IEEE695ObjectFile.Read makes of it. objectfile joins two moduleset blocks into the debug section
 * and adds a data section of three code records. It then computes a header whose section table
 * points at both sections. num and id supply the number and name encodings that all parts share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EldaRix.Document.CodeObject.IEEE695;
using Xunit;

namespace EldaRix.Tests.Core
{
    /// <summary>
    /// An IEEE-695 object file built here: a header with the section offsets, a debug section
    /// with two modules whose line-number records are paired with address records, and a data
    /// section with three contiguous code records.
    /// </summary>
    public class IEEE695Tests
    {
        /// <summary>
        /// Values 0..127 take one byte, and anything larger takes 0x84 followed by four big-endian
        /// bytes, so 0x1000 becomes 84 00 00 10 00.
        /// </summary>
        static byte[] num(uint v)
        {
            if (v <= 127) return new byte[] { (byte)v };
            return new byte[] { 0x84, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        /// <summary>
        /// A one-byte length followed by the ASCII characters, so "C166" gives five bytes.
        /// </summary>
        static byte[] id(string s)
        {
            return new byte[] { (byte)s.Length }.Concat(Encoding.ASCII.GetBytes(s)).ToArray();
        }

        static byte[] objectfile()
        {
            byte[] debug = new byte[0];
            foreach (byte[] m in new[] {
                moduleset("main.c", 10, 0x1000, 12, 0x1008, 15, 0x1010),
                moduleset("util.c", 3, 0x2000, 4, 0x2004) })
            {
                debug = debug.Concat(m).ToArray();
            }

            List<byte> data = new List<byte>();
            // The leading records name section 1 and give 0x1000, which the test later expects as
            // the block's start address.
            data.Add(0xE5); data.AddRange(num(1));
            data.AddRange(new byte[] { 0xE2, 0xD0 }); data.AddRange(num(1)); data.AddRange(num(0x1000));
            // b takes 0, 4 and 8, giving bytes 10..13, 14..17 and 18..1B, so the code at 0x1008
            // reads 18 19 1A 1B.
            for (byte b = 0; b < 12; b += 4)
            {
                data.Add(0xED); data.AddRange(num(4));
                data.AddRange(new byte[] { (byte)(0x10 + b), (byte)(0x11 + b), (byte)(0x12 + b), (byte)(0x13 + b) });
            }
            data.Add(0xE1);

            List<byte> header = new List<byte>();
            header.Add(0xE0); header.AddRange(id("C166")); header.AddRange(id("ENGINE"));
            header.AddRange(new byte[] { 0xEC, 8, 2, 0xCC });
            // Eight table entries of eight bytes each (E2 D7 entry, then 84 and four offset bytes)
            // follow the header, so the debug section starts right after them.
            int headerlength = header.Count + 8 * 8;
            uint debugoffset = (uint)headerlength;
            uint dataoffset = debugoffset + (uint)debug.Length;
            for (byte entry = 0; entry < 8; entry++)
            {
                // Entry 4 gets the debug offset, entry 5 the data offset, and the other six are
                // zero.
                uint offset = entry == 4 ? debugoffset : entry == 5 ? dataoffset : 0;
                header.AddRange(new byte[] { 0xE2, 0xD7, entry });
                header.AddRange(new byte[] { 0x84, (byte)(offset >> 24), (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset });
            }
            return header.Concat(debug).Concat(data).ToArray();
        }

        // A module block (data set 5): name, then line-number (F1) and address (E2) records per
        // line, then the end-of-module marker.
        static byte[] moduleset(string name, params uint[] lineaddress)
        {
            List<byte> body = new List<byte>(id(name));
            for (int i = 0; i < lineaddress.Length; i += 2)
            {
                // Keys count from 1 within each module and pair each F1 line record with the E2
                // address record after it.
                uint key = (uint)(i / 2 + 1);
                body.AddRange(new byte[] { 0xF1, 0xCE }.Concat(num(key)).Concat(num(0)).Concat(num(7)).Concat(num(lineaddress[i])).Concat(num(1)));
                body.AddRange(new byte[] { 0xE2, 0xCE }.Concat(num(key)).Concat(num(lineaddress[i + 1])));
            }
            body.Add(0xF9);
            // The set's length counts from its F8 marker: F8, kind, a five-byte length, the body.
            uint length = (uint)(2 + 5 + body.Count);
            return new byte[] { 0xF8, 0x05, 0x84, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }
                .Concat(body).ToArray();
        }

        [Fact]
        public void ObjectFileGivesModulesLineAddressesAndCode()
        {
            string path = Path.Combine(Path.GetTempPath(), "eldarix-ieee-" + Guid.NewGuid().ToString("N") + ".obj");
            File.WriteAllBytes(path, objectfile());
            IEEE695ObjectFile obj = new IEEE695ObjectFile();
            try
            {
                Assert.Equal(IEEE695Element.ReadResult.Success, obj.Read(path));
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Equal("C166", obj.Processor);
            Assert.Equal(new[] { "MAIN.C", "UTIL.C" }, obj.Modules.Select(m => m.Name).ToArray());
            // Names are stored as MAIN.C and UTIL.C, yet queries with main.c and Util.c succeed,
            // so lookup ignores case.
            Assert.Equal(0x1008u, obj.GetAddressOfSourceLine("main.c", 12));
            Assert.Equal(0x2004u, obj.GetAddressOfSourceLine("Util.c", 4));

            int line;
            bool exact;
            Assert.Same(obj.GetModuleFromName("main.c"), obj.GetModuleFromAddress(0x100A, out line, out exact));
            Assert.Equal(12, line);
            Assert.False(exact);

            // The three contiguous code records make one block.
            IEEE695DataBlock block = obj.DataBlocks.Single();
            Assert.Equal(0x1000u, block.StartAddress);
            // 0x1000 plus three four-byte records is 12 bytes, ending at 0x100B inclusive.
            Assert.Equal(0x100Bu, block.EndAddress);
            Assert.Equal(new byte[] { 0x18, 0x19, 0x1A, 0x1B }, obj.GetCodeBuffer().GetData(0x1008, 4));

            // A file that does not start with the header marker is refused.
            File.WriteAllBytes(path, new byte[] { 0x00, 0x01 });
            Assert.Equal(IEEE695Element.ReadResult.InvalidSignature, new IEEE695ObjectFile().Read(path));
            File.Delete(path);
        }
    }
}
