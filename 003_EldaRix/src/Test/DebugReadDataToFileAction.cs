/*
 * Copies a block of target memory into a binary file. The path is resolved and its folder created
 * if needed; the file is then opened and positioned at FileOffset, and NumberBytes bytes read from
 * the hex address are written there. The file is opened before the read and closed whether or not
 * the read succeeds. Only after closing does a null read abort the test.
 */
using System.IO;
using System.Xml.Serialization;

using EldaRix.IO.Debug;
using EldaRix.Test.Equipment;

namespace EldaRix.Test
{
    [XmlType("debugReadDataToFile")]
    public class DebugReadDataToFileAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string Pathname { get; set; }

        [XmlAttribute("address")]
        public string Address { get; set; }

        [XmlAttribute("nbytes")]
        public int NumberBytes { get; set; }

        [XmlAttribute("offset")]
        public int FileOffset { get; set; }

        public override void Execute(TestProcedure procedure, TestItem item, TestScriptActionContext context)
        {
            TestDebugTarget target = procedure.GetTestEquipment<TestDebugTarget>(Device);
            if (target == null)
            {
                throw new TestAbortException(string.Format("Debug operation on unknown target device {0}.", Device));
            }

            // Cannot open a file for writing if containing folder doesn't exist
            string filepath = Pathname;
            // A relative path is placed under the script's output file folder; a rooted path is
            // used as given.
            if (!System.IO.Path.IsPathRooted(filepath))
            {
                filepath = Path.Combine(Script.SendOutputFileSourcePath, filepath);
            }
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filepath)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filepath));
            }

            // Open the file, seek to the right point, write all bytes
            BinaryWriter binarydatafile = null;

            FileStream xilinxbinfile;
            try
            {
                // OpenOrCreate does not truncate, so existing bytes outside the written range are
                // kept. For example, writing 16 bytes at offset 32 into a 100-byte file leaves the
                // file 100 bytes long.
                xilinxbinfile = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                binarydatafile = new BinaryWriter(xilinxbinfile);
                binarydatafile.Seek(FileOffset, SeekOrigin.Begin);
            }
            catch
            {
                throw new TestAbortException("Failed to open binary file for writing when saving data from DebugReadBlock action.");
            }

            byte[] data = target.ReadBlock(readhex(Address), NumberBytes);
            if (data != null)
            {
                binarydatafile.Write(data);
            }
            // Flush and Close run before the null check, so the handle opened with FileShare.None
            // is released even when the read failed.
            binarydatafile.Flush();
            binarydatafile.Close();

            if (data == null)
            {
                throw new TestAbortException("Failed to read data block from target to write to file.");
            }
        }
    }
}
