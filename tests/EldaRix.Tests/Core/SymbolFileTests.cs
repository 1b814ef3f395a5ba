/*
 * Writes a linker map and an assembler data file to a temp folder, reads each, merges them, and
 * checks which symbols stay located.
 */
using System;
using System.IO;
using System.Linq;
using EldaRix.DeviceDescription.Source;
using EldaRix.IO;
using Xunit;

namespace EldaRix.Tests.Core
{
    /// <summary>
    /// C166 symbols: the assembler data section gives labels and sizes, the linker map their
    /// addresses; merging the two keeps the symbols whose location is known.
    /// </summary>
    public class SymbolFileTests
    {
        [Fact]
        public void DataSectionMergedWithLinkerMapGivesLocatedSymbols()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-sym-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string map = Path.Combine(folder, "ecu.map");
            // The map yields only RPM_VALUE, FLAGS and FLAG_READY, two of them from the first
            // line. TMP (LOC) and BUFFER (after "Interrupt table") are not among them.
            File.WriteAllLines(map, new[] {
                "L166 LINKER/LOCATER",
                "Symbol table of ECU.OUT",
                "RPM_VALUE      1   0F200h   WOR   GLB      FLAGS   2   0F204h   WOR   GLB",
                "FLAG_READY     3   0FD10h.3 BIT   GLB",
                "TMP            4   0F300h   BYT   LOC",
                "Interrupt table",
                "BUFFER         5   0F400h   BYT   GLB" });
            string asm = Path.Combine(folder, "data.a66");
            File.WriteAllLines(asm, new[] {
                "; calibration RAM",
                "RPM_VALUE   DSW 1",
                "FLAGS       DSW 1      ; status bits",
                "FLAG_READY  BIT FLAGS.3",
                "BUFFER      DSB 10h" });

            SourceOutputMapFile mapfile = new SourceOutputMapFile();
            Assert.True(mapfile.Read(map));
            Assert.Equal(new[] { "RPM_VALUE", "FLAGS", "FLAG_READY" }, mapfile.Symbols.Select(s => s.Label).ToArray());

            SourceDataSectionFile data = new SourceDataSectionFile();
            Assert.True(data.Read(asm, DataClass.RAM, 3, 4));
            // DSB 10h reserves 16 bytes, so BUFFER's length is 0x10.
            Assert.Equal(16u, data.Symbols["BUFFER"].Length);
            Assert.Equal("FLAGS", data.Symbols["FLAG_READY"].Parent);

            // BUFFER gets no address from the map, so ClearUndefined drops it and the three mapped
            // symbols remain.
            Assert.True(data.Merge(mapfile, 0xF000));
            data.ClearUndefined();

            Assert.Equal(new[] { "RPM_VALUE", "FLAGS", "FLAG_READY" }, data.Symbols.Select(s => s.Label).ToArray());
            SourceCodeSymbol ready = data.Symbols["flag_ready"];
            Assert.Equal(SourceCodeSymbolType.Bit, ready.Type);
            // The map entry 0FD10h.3 gives address 0xD10, bit 3 and segment 3, and the lookup by
            // "flag_ready" shows labels match regardless of case.
            Assert.Equal(0xD10u, ready.Address);
            Assert.Equal((byte)3, ready.Bit);
            Assert.Equal((ushort)3, ready.Segment);
            Directory.Delete(folder, true);
        }
    }
}
