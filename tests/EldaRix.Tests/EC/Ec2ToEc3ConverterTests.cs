// Converter tests on the sample template described in Ec2DocumentTests.cs (Data/EC/940BC05A.ec2).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EldaRix.DeviceDescription.EC2;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.TextFile;
using Xunit;

namespace EldaRix.Tests.EC
{
    /// <summary>
    /// Each test gets a fresh temp folder with a unique name. xUnit creates a new instance for
    /// every test and calls Dispose afterwards, which deletes the folder and everything written
    /// into it.
    /// </summary>
    public class Ec2ToEc3ConverterTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "eldarix-ec-" + Guid.NewGuid().ToString("N"));

        public Ec2ToEc3ConverterTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        string TempFile(string name)
        {
            return Path.Combine(m_folder, name);
        }

        [Fact]
        public void FromEC2GivesTheTemplatesChannelsSettingTableAndScales()
        {
            // FromEC2 reads and converts the sample template in one call. The Pathname and
            // SourceType checks show that the result records its source EC2 file.
            Ec3Document doc = Ec3Document.FromEC2(Ec2DocumentTests.SamplePath);

            Assert.NotNull(doc);
            Assert.Equal(Ec2DocumentTests.SamplePath, doc.Pathname);
            Assert.Equal(Ec3DocumentSourceType.Ec2File, doc.SourceType);
            // The chip length of 1000 hex becomes DataSize 0x1000, and the comment field keeps its
            // address F00 and its 40 hex bytes.
            Assert.Equal(0x1000u, doc.Properties.DataSize);
            Assert.Equal(0xF00, doc.Properties.CommentField.Data.Address);
            Assert.Equal(0x40, doc.Properties.CommentField.Data.NumberBytes);

            Ec3UserInterface ui = doc.UserInterface;
            Ec3UserItem rpm = ui.GetUserItem("RPM");
            Assert.Equal(Ec3UserItemType.Channel, rpm.UserItemType);
            Assert.Equal("Engine Speed", rpm.Identity.Title);
            Assert.Equal(DataClass.RAM, rpm.DataItem.AddressSpace.Class);
            Assert.Equal(0x1000, rpm.DataItem.Address);
            Assert.Equal(Ec3DataItemDataType.Unsign_16, rpm.DataType);
            // SC_RPM is 1 rpm per bit, so raw 3000 scales to 3000. The trailing 6 is the precision
            // of the comparison.
            Assert.Equal(3000.0, rpm.OutputAxis.Scaling.ScaleValue(3000), 6);
            Assert.Equal("rpm", rpm.DefaultUnitSymbol);

            Ec3UserItem tps = ui.GetUserItem("TPS");
            Assert.Equal(Ec3DataItemDataType.Unsign_8, tps.DataType);
            // TPS maps 0..255 to 0..100 %, so the raw maximum 255 scales to 100.0, shown with one
            // decimal place.
            Assert.Equal(100.0, tps.OutputAxis.Scaling.ScaleValue(255), 6);
            Assert.Equal(1, tps.OutputAxis.Scaling.DecimalPlaces);

            Ec3UserItem clt = ui.GetUserItem("CLT");
            Assert.Equal(Ec3DataItemDataType.Sign_8, clt.DataType);
            // CLT is a signed byte, so raw -40 stays -40 in the standard temperature unit.
            Assert.Equal(-40.0, clt.OutputAxis.Scaling.ScaleValue(-40), 6);
            Assert.True(clt.OutputAxis.Scaling.Unit.IsStandard);
            Assert.Equal("°C", clt.DefaultUnitSymbol);
            Assert.Single(clt.Conditions);
            // The CLT alarm becomes a condition whose state map treats the value 1, the alarm
            // target, as an alarm.
            Assert.True(clt.Conditions.First.Value.OutputAxis.StateMap.Match(1L).IsAlarm);

            Ec3UserItem ign = ui.GetUserItem("IGN");
            Assert.Equal(Ec3DataItemDataType.Sign_16, ign.DataType);
            // IGN is 0.1 per bit, so raw -100 gives -10.0. Its custom unit text carries over as
            // the default symbol.
            Assert.Equal(-10.0, ign.OutputAxis.Scaling.ScaleValue(-100), 6);
            Assert.True(ign.OutputAxis.Scaling.Unit.IsCustom);
            Assert.Equal("deg BTDC", ign.DefaultUnitSymbol);

            Ec3UserItem runtime = ui.GetUserItem("RUNTIME");
            Assert.Equal(Ec3DataItemDataType.Unsign_32, runtime.DataType);
            Assert.Equal(0x1008, runtime.DataItem.Address);
            // Address lookup in RAM segment 0 at 0x1004 returns the very IGN object that
            // GetUserItem gave.
            Assert.Same(ign, ui.GetFirstRealRamItemWithAddress(0, 0x1004));

            Ec3UserItem status = ui.GetUserItem("STATUS");
            Assert.True(status.IsTextBased);
            // STATUS is matched through its mask 3: 0x21 & 3 = 1, which is Cranking.
            Assert.Equal("Cranking", status.OutputAxis.StateMap.Match(0x21L).Identity.Title);

            Ec3UserItem idle = ui.GetUserItem("IDLE");
            Assert.Equal(Ec3UserItemType.Setting, idle.UserItemType);
            Assert.Equal(DataClass.Chipfile, idle.DataItem.AddressSpace.Class);
            // The setting lives in the chip file space, not in RAM.
            Assert.Equal(0x100, idle.DataItem.Address);

            Ec3UserItem fuel = ui.GetUserItem("FUEL");
            Assert.Equal(Ec3UserItemType.Table2d, fuel.UserItemType);
            Assert.Equal(8, fuel.DataItem.ArrayWidth);
            Assert.Equal(8, fuel.NumberBytes);
            // The axis runs from 1000 to 8000 rpm over 8 points, 1000 apart, so index 7 scales to
            // 1000 + 7 * 1000 = 8000. The axis source resolves to the same RPM user item object.
            Assert.Equal(8000.0, fuel.FirstInputAxis.Scaling.ScaleValue(7), 6);
            Assert.Same(rpm, fuel.FirstInputAxis.SourceAxisIndexVariable.SourceUserItem);

            // The variant is keyed by its tag and titled by the prototype line that names the tag.
            Ec3UserItem idlehot = ui.GetUserItem("IDLEHOT");
            Assert.Equal(Ec3UserItemType.Setting, idlehot.UserItemType);
            Assert.Equal(0x102, idlehot.DataItem.Address);
            Assert.Equal("Hot Idle Speed", idlehot.Identity.Title);
            Assert.True(idlehot.Browsable);
            // The variant shares IDLE's SC_RPM scale, so raw 800 reads as 800.
            Assert.Equal(800.0, idlehot.OutputAxis.Scaling.ScaleValue(800), 6);
            // The folder keeps the template order, with the variant placed by its tag.
            Assert.Equal(new[] { "IDLE", "FUEL", "IDLEHOT" },
                ui.UserItemTree.GetFolder("Calibration", '|', false).Nodes.Select(e => e.ItemRef).ToArray());

            Ec3TreeNode sensors = ui.UserItemTree.GetFolder("Engine|Sensors", '|', false);
            Assert.Equal(new[] { "CLT", "RUNTIME" }, sensors.Nodes.Select(e => e.ItemRef).ToArray());
            // Collection DASH keeps its keys in listed order. The special function's code, 10 in
            // the template, arrives as 0x10.
            Assert.Equal(new[] { "RPM", "TPS", "CLT" }, ui.UserItemLists["DASH"].UserItems.ToArray());
            Ec3CommandFunction reset = doc.CommandInterface.Functions.Single();
            Assert.Equal(0x10, reset.CommandCode);
            Assert.Equal("Reset Adaptions", reset.Identity.Title);

            Ec3AddressSpace chipfile = doc.DataStructure.GetAddressSpace(DataClass.Chipfile, 0, false);
            Ec3MappingVector vector = doc.CalibrationInterface.Vectors.Single();
            Assert.Equal("Map Selection", vector.Identity.Title);
            // DataRef and ModeRef are keys into the chip file space, resolved here to the data
            // byte at 0x300 and the mode byte at 0x301.
            Assert.Equal(0x300, chipfile.GetDataItem(vector.DataRef).Address);
            Assert.Equal(0x301, chipfile.GetDataItem(vector.ModeRef).Address);
            // DefaultModeValue takes the mode byte's default of 1, and the last mode, Sport,
            // carries the value 1.
            Assert.Equal(1UL, vector.DefaultModeValue);
            Assert.Equal(new[] { "Economy", "Sport" }, vector.Modes.Select(e => e.Identity.Title).ToArray());
            Assert.Equal(1UL, vector.Modes.Last.Value.Value);
            Ec3MappingControl control = doc.CalibrationInterface.Controls.Single();
            Assert.Equal("Map Switch", control.Identity.Title);
            Assert.Equal("MAPSEL", control.DefaultVectorRef);
            // The control refers to vector MAPSEL by key and to its own data item at 0x310.
            Assert.Equal(0x310, chipfile.GetDataItem(control.DataRef).Address);
        }

        [Fact]
        public void MissingPropertiesStopsTheConversion()
        {
            string text = File.ReadAllText(Ec2DocumentTests.SamplePath);
            int start = text.IndexOf("[PROPERTIES]");
            int end = text.IndexOf("[end PROPERTIES]") + "[end PROPERTIES]".Length;
            string path = TempFile("940BC05A.ec2");
            // The copy keeps the sample's file name inside the temp folder, but without the
            // PROPERTIES section.
            File.WriteAllText(path, text.Remove(start, end - start));

            DocumentErrorLevel level = DocumentErrorLevel.None;
            // A missing PROPERTIES section is a structural error, which the RelationalError limit
            // does not accept. So both the Convert overload with a ref level and FromEC2 return
            // null.
            Assert.Null(new Ec2ToEc3Converter().Convert(path, DocumentErrorLevel.RelationalError, ref level));
            Assert.Null(Ec3Document.FromEC2(path));
        }

        [Fact]
        public void UnresolvedReferencesAreRelationalErrorsThatTheConversionAccepts()
        {
            // SC_NONE names no scale and NOIDLE names no parameter. FUEL therefore loses its axis
            // scaling and IDLE loses its only prototype line, and both faults are relational
            // errors.
            string text = File.ReadAllText(Ec2DocumentTests.SamplePath)
                .Replace("1 = SC_RPMAXIS", "1 = SC_NONE")
                .Replace("IDLE, Idle Speed", "NOIDLE, Idle Speed");
            EC2Document ec2 = Ec2DocumentTests.ReadText(text);

            // With RelationalError as the accepted level, the conversion still produces a
            // document.
            Ec3Document doc = new Ec2ToEc3Converter().Convert(ec2, DocumentErrorLevel.RelationalError);
            Assert.NotNull(doc);
            Ec3UserItem fuel = doc.UserInterface.GetUserItem("FUEL");
            // Without its axis scaling, the FUEL table falls back to width 1 and has no input
            // scaling.
            Assert.Equal(1, fuel.DataItem.ArrayWidth);
            Assert.Null(fuel.FirstInputAxis.Scaling);
            // A parameter that no enabled prototype shows is kept but not browsable.
            Assert.False(doc.UserInterface.GetUserItem("IDLE").Browsable);
        }

        [Fact]
        public void Ec3DocumentWrittenAndReadAgainKeepsTheConvertedTemplate()
        {
            Ec3Document doc = new Ec2ToEc3Converter().Convert(Ec2DocumentTests.SamplePath, DocumentErrorLevel.RelationalError);
            string path = TempFile("940BC05A.ec3");
            // Write returns true on success. The read-back document must then rebuild the same
            // items and links.
            Assert.True(Ec3Document.Write(path, doc));

            Ec3Document read = Ec3Document.Read(path);

            Assert.NotNull(read);
            Assert.Equal(Ec3DocumentSourceType.Ec3File, read.SourceType);
            Assert.Equal(doc.UserInterface.UserItems.Count, read.UserInterface.UserItems.Count);
            // Address lookup, data type, absolute address and scaling must all survive the EC3
            // round trip.
            Ec3UserItem ign = read.UserInterface.GetFirstRealRamItemWithAddress(0, 0x1004);
            Assert.Equal("IGN", ign.Key);
            Assert.Equal(Ec3DataItemDataType.Sign_16, ign.DataType);
            Assert.Equal(0x1004u, ign.DataItem.AbsoluteAddress);
            Assert.Equal(-10.0, ign.OutputAxis.Scaling.ScaleValue(-100), 6);
            Assert.Equal("Running", read.UserInterface.GetUserItem("STATUS").OutputAxis.StateMap.Match(2L).Identity.Title);
            Ec3UserItem fuel = read.UserInterface.GetUserItem("FUEL");
            Assert.Equal(8, fuel.DataItem.ArrayWidth);
            // Assert.Same shows that the axis source is rebound to the RPM item of the read
            // document itself.
            Assert.Same(read.UserInterface.GetUserItem("RPM"), fuel.FirstInputAxis.SourceAxisIndexVariable.SourceUserItem);
            Assert.Equal(0xF00, read.Properties.CommentField.Data.Address);
            // After reading, tree nodes resolve their references to TargetUserItem objects.
            Assert.Equal(new[] { "CLT", "RUNTIME" },
                read.UserInterface.UserItemTree.GetFolder("Engine|Sensors", '|', false).Nodes.Select(e => e.TargetUserItem.Key).ToArray());
        }

        [Fact]
        public void Ec3BindingsToVirtualAndConstantItemsReadBackToTheDocumentsItems()
        {
            Ec3Document doc = new Ec3Document();
            Assert.True(doc.DataStructure.CreateRAMSpace());
            Ec3AddressSpace ram = doc.DataStructure.GetAddressSpace(DataClass.RAM, 0, false);
            // Builds TOTAL, computed from the virtual item SCALED, which combines RPM and the
            // constant GAIN (2.0). TOTAL names its input x.
            Ec3UserItem rpm = doc.UserInterface.CreateDataChannel("RPM_D", "RPM", ram, 0x100, 2, false, "Engine speed", null);
            Ec3UserItem total = doc.UserInterface.CreateDataChannel("TOTAL_D", "TOTAL", ram, 0x102, 2, false, "Total", null);
            Ec3ConstantItem gain = new Ec3ConstantItem(doc, "GAIN", Ec3BindingDataType.Real);
            gain.DoubleData = new[] { 2.0 };
            doc.UserInterface.ConstantItems.AddLast(gain);
            Ec3VirtualItem scaled = new Ec3VirtualItem(doc, "SCALED");
            scaled.Sources.AddLast(new Ec3Binding(doc, rpm));
            scaled.Sources.AddLast(new Ec3Binding(doc, gain));
            doc.UserInterface.CalculatedItems.AddLast(scaled);
            total.Source = new Ec3Binding(doc, scaled);
            total.Source.VariableName = "x";
            string path = TempFile("virtual.ec3");
            Assert.True(Ec3Document.Write(path, doc));

            Ec3Document read = Ec3Document.Read(path);

            Ec3Binding source = read.UserInterface.GetUserItem("TOTAL").Source;
            // After reading, each binding points at the object held in the read document's own
            // collections: SCALED for TOTAL, and GAIN as SCALED's last source.
            Assert.Same(read.UserInterface.CalculatedItems["SCALED"], source.SourceVirtualItem);
            Assert.Equal("x", source.VariableName);
            Assert.Same(read.UserInterface.ConstantItems["GAIN"], source.SourceVirtualItem.Sources.Last.Value.SourceConstantItem);
        }

        [Fact]
        public void Ec3DisplayRangeReadsTheSameUnderAnotherCulture()
        {
            // Raising the fuel display maximum to 25.5 puts a fractional number into the written
            // file.
            EC2Document ec2 = Ec2DocumentTests.ReadText(File.ReadAllText(Ec2DocumentTests.SamplePath)
                .Replace("Display Maximum = 25\n", "Display Maximum = 25.5\n"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                Ec3Document doc = new Ec2ToEc3Converter().Convert(ec2, DocumentErrorLevel.RelationalError);
                string path = TempFile("940BC05A.ec3");
                // The file is written under en-US, where the decimal separator is a dot.
                Assert.True(Ec3Document.Write(path, doc));

                // The same file opened where the decimal separator is a comma.
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                Ec3Document read = Ec3Document.Read(path);
                Ec3AxisRange range = read.UserInterface.GetUserItem("FUEL").OutputAxis.DefaultRange;
                Assert.Equal(0.0, range.LowerBound.DoubleConstant);
                // The bound must still read as 25.5 under de-DE, where a culture-dependent parse
                // could misread the dot.
                Assert.Equal(25.5, range.UpperBound.DoubleConstant);
            }
            finally
            {
                // Restores the original culture even when an assert has failed.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
