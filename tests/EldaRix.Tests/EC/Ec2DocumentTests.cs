// The hand-made template Data/EC/940BC05A.ec2 (model 940B, firmware C05x, revision A) holds:
//   PROPERTIES  chip file 0000..0FFF (Chip Length 1000 hex), comment field F00, 40 hex bytes.
//   Channels (RAM, segment 0), key = title (scale):
//     RPM     1000  2 bytes unsigned  Engine Speed        (SC_RPM  0..65535 rpm, 1 rpm a bit)
//     TPS     1002  1 byte  unsigned  Throttle Position   (SC_PCT  0..255 -> 0..100 %, 1 dp)
//     CLT     1003  1 byte  signed    Coolant Temperature (SC_TEMP -128..127 ^C, standard unit)
//     IGN     1004  2 bytes signed    Ignition Advance    (SC_ADV  0.1 a bit, custom unit "deg BTDC")
//     RUNTIME 1008  4 bytes unsigned  Run Time            (SC_TIME 1 s a bit)
//     STATUS  100C  1 byte  unsigned  Engine Status       (SS_STATUS mask 3: 0 Stopped, 1 Cranking, 2 Running)
//   Setting (chip file): IDLE 0100, 2 bytes, Idle Speed (SC_RPM).
//   2-D table (chip file): FUEL 0200, 8 x 1 byte, Fuel Map (SC_FUEL 0..25.5 ms), axis SC_RPMAXIS
//     1000..8000 rpm in 8 points, read by RPM.
//   Variant (block IDLE_HOT, tag IDLEHOT, English "Idle Speed Hot") of IDLE: setting 0102, 2 bytes,
//     SC_RPM, titled "Hot Idle Speed" by its prototype line in Calibration.
//   Folders: Engine (RPM, TPS, IGN, STATUS), Engine|Sensors (CLT, RUNTIME), Calibration (IDLE, FUEL,
//   IDLEHOT).
//   Collection DASH (RPM, TPS, CLT); an alarm on CLT (byte 1020, mask 1, target 1); one special
//   function Tools|Reset Adaptions (code 10, command RESET).
//   Mapping vector MAPSEL "Map Selection" (chip file 0300, 1 byte, default 0; mode byte 0301, default
//   1; modes 0 Economy, 1 Sport) and mapping control MAPCTL "Map Switch" (0310, 1 byte, default
//   vector MAPSEL).
using System;
using System.IO;
using System.Linq;
using System.Text;
using EldaRix.DeviceDescription.EC2;
using EldaRix.TextFile;
using Xunit;

namespace EldaRix.Tests.EC
{
    public class Ec2DocumentTests : IDisposable
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "eldarix-ec-" + Guid.NewGuid().ToString("N"));

        public Ec2DocumentTests()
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

        public static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "EC", "940BC05A.ec2");

        public static EC2Document ReadText(string text)
        {
            EC2Document ec2 = new EC2Document();
            Assert.True(ec2.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)), true));
            return ec2;
        }

        [Fact]
        public void Ec2DocumentWrittenAndReadAgainKeepsItsContent()
        {
            EC2Document first = new EC2Document();
            Assert.True(first.Read(SamplePath, true));
            string path1 = TempFile("first.ec2");
            string path2 = TempFile("second.ec2");
            Assert.True(first.Write(path1));

            EC2Document second = new EC2Document();
            Assert.True(second.Read(path1, true));
            Assert.True(second.Write(path2));

            // The comment header (build time, names from the path) differs; the rest must not.
            Func<string, string[]> content = p => File.ReadAllLines(p).Where(l => !l.TrimStart('\uFEFF').StartsWith("#")).ToArray();
            Assert.Equal(content(path1), content(path2));

            Assert.Equal(first.Parameters.Count, second.Parameters.Count);
            EC2Parameter fuel = second.Parameters["FUEL"];
            Assert.Equal(2, fuel.NumberDimensions);
            Assert.Equal(0x200, fuel.Address);
            Assert.Equal("SC_RPMAXIS", fuel.AxisScaling[0]);
            Assert.Equal("RPM", fuel.AxisVariable[0]);
            Assert.True(second.Parameters["IGN"].Signed);
            Assert.Equal(-3276.8, second.NumericScales["SC_ADV"].ScaleMinimum);
            Assert.Equal(3, second.StringScales["SS_STATUS"].Items.Count);
            Assert.Equal("Engine|Sensors", second.ParameterFolders["SENSORS"].FolderPath);
            Assert.Equal(0xF00u, second.ChipCommentStart);
            EC2Variant variant = second.VariantsByOwnKey["IDLEHOT"];
            Assert.Same(variant, second.Variants["IDLE_HOT"]);
            Assert.Same(second.Parameters["IDLE"], variant.BaseParameterLink);
            Assert.Equal("Hot Idle Speed", variant.Prototypes.Single().Title);
            Assert.Equal(new[] { "Economy", "Sport" }, second.MappingVectors["MAPSEL"].Modes.Select(e => e.Title).ToArray());
            Assert.Equal("MAPSEL", second.MappingControls["MAPCTL"].DefaultVector);
        }

        [Fact]
        public void DatasumPropertiesAreKeptWhenTheTemplateIsSaved()
        {
            string text = File.ReadAllText(SamplePath).Replace("[end PROPERTIES]",
                "Datasum Method = Sum16\nDatasum Region Size = 800\nDatasum Store Segment = 2\nDatasum Store Address = FFE\n[end PROPERTIES]");
            string path = TempFile("datasum.ec2");
            Assert.True(ReadText(text).Write(path));

            EC2Document second = new EC2Document();
            Assert.True(second.Read(path, true));
            Assert.Equal("SUM16", second.DataChecksumMethod);
            Assert.Equal(0x800u, second.DataChecksumRegionSize);
            Assert.Equal((ushort)2, second.DataChecksumStoreSegment);
            Assert.Equal((ushort)0xFFE, second.DataChecksumStoreAddress);
        }

        [Fact]
        public void MissingPropertiesIsTheStructuralErrorTheReaderDefines()
        {
            string text = File.ReadAllText(SamplePath);
            int start = text.IndexOf("[PROPERTIES]");
            int end = text.IndexOf("[end PROPERTIES]") + "[end PROPERTIES]".Length;
            EC2Document ec2 = ReadText(text.Remove(start, end - start));

            EC2DocumentError error = ec2.Errors.Single(e => e.Type == EC2DocumentErrorType.PropertiesSectionNotFound);
            Assert.Equal(DocumentErrorLevel.StructuralError, error.Level);
            Assert.Equal(DocumentErrorLevel.StructuralError, ec2.Errors.GetOverallErrorLevel());
        }

        [Fact]
        public void UnresolvedReferencesAreRelationalErrors()
        {
            string text = File.ReadAllText(SamplePath)
                .Replace("1 = SC_RPMAXIS", "1 = SC_NONE")
                .Replace("IDLE, Idle Speed", "NOIDLE, Idle Speed");
            EC2Document ec2 = ReadText(text);

            Assert.Contains(ec2.Errors, e => e.Type == EC2DocumentErrorType.ParameterPrimaryAxisScalingNotFound && e.Info == "FUEL");
            Assert.Contains(ec2.Errors, e => e.Type == EC2DocumentErrorType.ParameterPrototypeNoParameterDefinition && e.Info == "NOIDLE");
            Assert.Equal(DocumentErrorLevel.RelationalError, ec2.Errors.GetOverallErrorLevel());
            Assert.Empty(ec2.Parameters["IDLE"].Prototypes);
        }
    }
}
