/*
 * Checks the cabinet compressor and decompressor against the gcab command-line tool. Cabinets
 * written by the code must be listed and extracted by gcab, cabinets gcab makes with and without
 * compression must be extracted by the code, and a stored cabinet whose blocks depend on the block
 * before must extract. xUnit makes a new instance for each test, so each test gets its own temp
 * folder from the constructor, deleted with its contents in Dispose. gcab is started by name, so
 * it must be found on the PATH.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EldaRix.Compression.Cabinet;
using Xunit;

namespace EldaRix.Tests.Pack
{
    /// <summary>
    /// The cabinet layer of the packed files, checked against Debian's gcab.
    /// </summary>
    public class CabinetTests : IDisposable
    {
        private readonly string m_folder;

        public CabinetTests()
        {
            // The random folder name keeps separate runs from sharing files.
            m_folder = Path.Combine(Path.GetTempPath(), "pack-cab-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Two files that together span several 32 KiB blocks, one of them text that compresses
        /// and refers back across block boundaries, one random.
        /// </summary>
        private Dictionary<string, byte[]> makefiles(string folder)
        {
            Directory.CreateDirectory(folder);
            // The fixed seed gives the same text and noise on every run.
            Random random = new Random(7);
            string[] words = { "logger", "session", "channel", "frame", "resume", "0x5A", "0xA5" };
            MemoryStream text = new MemoryStream();
            // The text grows to at least 100000 bytes, which is more than three 32 KiB blocks
            // (98304 bytes).
            while (text.Length < 100000)
            {
                byte[] word = System.Text.Encoding.ASCII.GetBytes(words[random.Next(words.Length)] + " ");
                text.Write(word, 0, word.Length);
            }
            byte[] noise = new byte[40000];
            // The 40000 random bytes do not compress, so both compressed and barely compressible
            // data are covered.
            random.NextBytes(noise);
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            files["directory.xml"] = text.ToArray();
            files["0000002A.raw"] = noise;
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                // The files are written to disk for the compressor or gcab to read. The returned
                // dictionary holds the expected bytes.
                File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
            }
            return files;
        }

        private static string gcab(string arguments, string workingfolder)
        {
            ProcessStartInfo start = new ProcessStartInfo("gcab", arguments)
            {
                WorkingDirectory = workingfolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // This returns gcab's standard output. A non-zero exit code fails the test with
                // the arguments and gcab's error text.
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, "gcab " + arguments + ": " + error);
                return output;
            }
        }

        /// <summary>
        /// Extracts a cabinet the way PackedFile does: a CabIO handle per file, closed again in
        /// the close notification. Returns the names in the order they were closed.
        /// </summary>
        private static List<string> extract(string cab, string folder)
        {
            Directory.CreateDirectory(folder);
            List<string> closed = new List<string>();
            CabDecompressor decompressor = new CabDecompressor();
            decompressor.NotifyCopyFile += (sender, e) =>
            {
                int err = 0;
                // e.args.str1 is the file's name inside the cabinet. The opened handle is handed
                // back through Result for the decompressor to write into.
                e.Result = (int)CabIO.FileOpen(Path.Combine(folder, e.args.str1), FileAccess.Write, FileShare.ReadWrite, FileMode.Create, ref err);
            };
            decompressor.NotifyCloseFile += (sender, e) =>
            {
                int err = 0;
                CabIO.FileClose(e.args.FileHandle, ref err, null);
                // Names are recorded at close, so the list gives the order in which extraction
                // finished each file.
                closed.Add(e.args.str1);
                e.Result = 1;
            };
            // IsCabinetFile must accept the file before ExtractFiles is called.
            Assert.True(decompressor.IsCabinetFile(cab, new FdiCabinetInfo()));
            Assert.True(decompressor.ExtractFiles(cab));
            return closed;
        }

        [Fact]
        public void CabinetWrittenByTheCodeIsListedAndExtractedByGcab()
        {
            string source = Path.Combine(m_folder, "in");
            Dictionary<string, byte[]> files = makefiles(source);
            string cab = Path.Combine(m_folder, "out.zraw");

            CabCompressor compressor = new CabCompressor(cab);
            Assert.True(compressor.AddAllFilesInFolder(source));
            // FlushCabinet is what completes the output file. Nothing is checked against gcab
            // until it returns true.
            Assert.True(compressor.FlushCabinet());

            // gcab -t lists one name per line, and the split drops the empty last entry.
            string[] listed = gcab("-t " + cab, m_folder).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "0000002A.raw", "directory.xml" }, listed);

            string extracted = Path.Combine(m_folder, "x");
            Directory.CreateDirectory(extracted);
            gcab("-x -C " + extracted + " " + cab, m_folder);
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                // Each extracted file must match its source byte for byte.
                Assert.Equal(file.Value, File.ReadAllBytes(Path.Combine(extracted, file.Key)));
            }
        }

        [Theory]
        [InlineData("-c")]
        [InlineData("-cz")]
        public void CabinetMadeByGcabIsExtractedByTheCode(string create)
        {
            string source = Path.Combine(m_folder, "in");
            Dictionary<string, byte[]> files = makefiles(source);
            string cab = Path.Combine(m_folder, "gcab.cab");
            gcab(create + " " + cab + " directory.xml 0000002A.raw", source);

            string extracted = Path.Combine(m_folder, "x");
            List<string> closed = extract(cab, extracted);

            // The files close in the order gcab was given them on its command line.
            Assert.Equal(new[] { "directory.xml", "0000002A.raw" }, closed);
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                Assert.Equal(file.Value, File.ReadAllBytes(Path.Combine(extracted, file.Key)));
            }
        }

        /// <summary>
        /// MSZIP blocks may refer back into the block before them, as those of the Windows cabinet
        /// API do; gcab writes independent blocks. Data/Pack/window.cab holds window.txt in two
        /// blocks, the second compressed with the first as its preset dictionary (zlib).
        /// </summary>
        [Fact]
        public void MsZipBlocksThatReferToTheBlockBeforeAreExtracted()
        {
            string cab = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Pack", "window.cab");
            System.Text.StringBuilder expected = new System.Text.StringBuilder();
            // Each line is 42 bytes, so 1200 lines make 50400 bytes: one full 32 KiB block and a
            // second one of 17632 bytes.
            for (int i = 0; i < 1200; i++)
            {
                expected.AppendFormat("{0:D5} logger session channel frame resume\n", i);
            }

            extract(cab, m_folder);
            Assert.Equal(expected.ToString(), File.ReadAllText(Path.Combine(m_folder, "window.txt")));
        }
    }
}
