/*
 * Round-trips .zraw and .box packages through PackedFile.SaveAll and PackedFile.Open. Files are
 * imported into a new package's working folder, the package is saved to a cabinet and closed, and
 * the reopened package's working folder is compared byte for byte. New must succeed before
 * ImportFile, and each package is closed after use. A file that cannot be opened as a package must
 * come back as null rather than throwing. Each test works in its own temp folder, created in the
 * constructor and deleted in Dispose.
 */
using System;
using System.IO;
using EldaRix.Compression;
using EldaRix.Logging.Onboard;
using Xunit;

namespace EldaRix.Tests.Pack
{
    /// <summary>
    /// The .zraw package job: raw logger files packed into a cabinet with directory.xml, and
    /// unpacked into a working folder again.
    /// </summary>
    public class PackedFileTests : IDisposable
    {
        private readonly string m_folder;

        public PackedFileTests()
        {
            m_folder = Path.Combine(Path.GetTempPath(), "pack-pkf-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ZrawWithTwoRawFilesOpensWithTheSameBytes()
        {
            byte[] first = new byte[65536];
            // One file is random bytes, which do not compress. The other repeats 0 to 250, which
            // compresses well.
            new Random(3).NextBytes(first);
            byte[] second = new byte[65536];
            for (int i = 0; i < second.Length; i++) second[i] = (byte)(i % 251);
            File.WriteAllBytes(Path.Combine(m_folder, "00000010.raw"), first);
            File.WriteAllBytes(Path.Combine(m_folder, "00000011.raw"), second);

            ZRAWFile zraw = new ZRAWFile();
            Assert.True(zraw.New());
            Assert.True(zraw.ImportFile(Path.Combine(m_folder, "00000010.raw")));
            Assert.True(zraw.ImportFile(Path.Combine(m_folder, "00000011.raw")));
            string path = Path.Combine(m_folder, "capture.zraw");
            Assert.True(PackedFile.SaveAll(zraw, path, "SDLogUtility", "R07"));
            zraw.Close();

            // The generic Open returns the package typed as a ZRAWFile, and the Stamp it reads
            // back carries the application name given to SaveAll.
            ZRAWFile opened = PackedFile.Open<ZRAWFile>(path, true);
            Assert.NotNull(opened);
            Assert.Equal("SDLogUtility", opened.Stamp.Application);
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(opened.WorkingFolder, "00000010.raw")));
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(opened.WorkingFolder, "00000011.raw")));
            opened.Close();
        }

        /// <summary>
        /// Saving leaves the open package's files readable, so saving it again gives a .zraw that
        /// opens with the same bytes.
        /// </summary>
        [Fact]
        public void ZrawSavedTwiceOpensWithTheSameBytes()
        {
            byte[] raw = new byte[4096];
            new Random(5).NextBytes(raw);
            File.WriteAllBytes(Path.Combine(m_folder, "00000020.raw"), raw);

            ZRAWFile zraw = new ZRAWFile();
            Assert.True(zraw.New());
            Assert.True(zraw.ImportFile(Path.Combine(m_folder, "00000020.raw")));
            string path = Path.Combine(m_folder, "twice.zraw");
            Assert.True(PackedFile.SaveAll(zraw, path, "SDLogUtility", "R07"));
            // After the first save, the open package's working file still holds the imported
            // bytes. The second save writes over the same .zraw path.
            Assert.Equal(raw, File.ReadAllBytes(Path.Combine(zraw.WorkingFolder, "00000020.raw")));
            Assert.True(PackedFile.SaveAll(zraw, path, "SDLogUtility", "R07"));
            zraw.Close();

            ZRAWFile opened = PackedFile.Open<ZRAWFile>(path, true);
            Assert.NotNull(opened);
            Assert.Equal(raw, File.ReadAllBytes(Path.Combine(opened.WorkingFolder, "00000020.raw")));
            opened.Close();
        }

        /// <summary>
        /// A BOX package opens as a BoxFile, with its code extracted where CodeExtractedPath says.
        /// </summary>
        [Fact]
        public void BoxPackageOpensAsBoxFileWithItsCode()
        {
            string code = Path.Combine(m_folder, "940BC050.hex");
            File.WriteAllText(code, ":00000001FF\n");

            BoxFile box = new BoxFile();
            box.HeaderInfo = new BoxFileHeaderInfo();
            // The header, with its code file name, is set before New creates the package.
            box.HeaderInfo.CodeFileName = "940BC050.hex";
            Assert.True(box.New());
            // The file is imported under the "CODE" name, which makes ContainsCode true after
            // reopening.
            Assert.True(box.ImportFile(code, "CODE"));
            string path = Path.Combine(m_folder, "update.box");
            Assert.True(PackedFile.SaveAll(box, path, "SDLogUtility", "R07"));
            box.Close();

            // The non-generic Open picks the package type from the file. The as cast gives null if
            // that type is not BoxFile.
            BoxFile opened = PackedFile.Open(path, true) as BoxFile;
            Assert.NotNull(opened);
            Assert.True(opened.ContainsCode);
            Assert.Equal(":00000001FF\n", File.ReadAllText(opened.CodeExtractedPath));
            opened.Close();
        }

        /// <summary>
        /// A file that is not a cabinet, and a cabinet whose data is corrupt, both open as null.
        /// </summary>
        [Fact]
        public void FileThatIsNotAGoodCabinetOpensAsNull()
        {
            string text = Path.Combine(m_folder, "notes.zraw");
            File.WriteAllText(text, "not a cabinet");
            Assert.Null(PackedFile.Open<ZRAWFile>(text, true));

            ZRAWFile zraw = new ZRAWFile();
            // The empty package is saved only to get a valid cabinet to damage, so these return
            // values are not checked.
            zraw.New();
            string corrupt = Path.Combine(m_folder, "corrupt.zraw");
            PackedFile.SaveAll(zraw, corrupt, "SDLogUtility", "R07");
            zraw.Close();
            byte[] bytes = File.ReadAllBytes(corrupt);
            // Flipping bits in a byte ten from the end damages the saved data while leaving the
            // file's start intact.
            bytes[bytes.Length - 10] ^= 0x55;
            File.WriteAllBytes(corrupt, bytes);
            Assert.Null(PackedFile.Open<ZRAWFile>(corrupt, true));
        }
    }
}
