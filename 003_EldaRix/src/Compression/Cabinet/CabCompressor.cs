using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EldaRix.Compression.Cabinet
{
    /// <summary>
    /// Writes a Microsoft Cabinet file, in the manner of the Windows FCI interface: files are
    /// added, and FlushCabinet writes them all into one MSZIP-compressed folder.
    /// </summary>
    public class CabCompressor
    {
        private string m_cabpathname;
        private List<string> m_files;

        public CabCompressor(string cabpathname)
        {
            m_cabpathname = cabpathname;
            m_files = new List<string>();
        }

        /// <summary>
        /// Adds the files directly in the folder (not those in its subfolders), stored under their
        /// own names. Returns false when the folder cannot be read.
        /// </summary>
        public bool AddAllFilesInFolder(string folder)
        {
            try
            {
                string[] files = Directory.GetFiles(folder);
                Array.Sort(files, StringComparer.Ordinal);
                m_files.AddRange(files);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the cabinet with every file added so far. On failure no cabinet is left behind
        /// and false is returned.
        /// </summary>
        public bool FlushCabinet()
        {
            try
            {
                using (FileStream stream = new FileStream(m_cabpathname, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    write(stream);
                }
                m_files.Clear();
                return true;
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(m_cabpathname);
                }
                catch
                {
                }
                return false;
            }
        }

        private void write(FileStream stream)
        {
            if (m_files.Count > ushort.MaxValue) throw new IOException("Too many files for one cabinet");
            BinaryWriter writer = new BinaryWriter(stream);

            // The CFFILE entries come first, to learn where the data begins.
            MemoryStream entries = new MemoryStream();
            BinaryWriter entrywriter = new BinaryWriter(entries);
            long folderoffset = 0;
            foreach (string pathname in m_files)
            {
                FileInfo info = new FileInfo(pathname);
                string name = info.Name;
                bool ascii = Encoding.UTF8.GetByteCount(name) == name.Length;
                ushort attributes = 0;
                if ((info.Attributes & FileAttributes.ReadOnly) != 0) attributes |= CabFormat.AttribReadOnly;
                if ((info.Attributes & FileAttributes.Hidden) != 0) attributes |= CabFormat.AttribHidden;
                if ((info.Attributes & FileAttributes.System) != 0) attributes |= CabFormat.AttribSystem;
                if ((info.Attributes & FileAttributes.Archive) != 0) attributes |= CabFormat.AttribArchive;
                if (ascii == false) attributes |= CabFormat.AttribNameIsUtf;
                if (folderoffset + info.Length > uint.MaxValue) throw new IOException("Too much data for one cabinet");

                entrywriter.Write((uint)info.Length);
                entrywriter.Write((uint)folderoffset);
                entrywriter.Write((ushort)0);                       // folder index
                entrywriter.Write(CabFormat.ToDosDate(info.LastWriteTime));
                entrywriter.Write(CabFormat.ToDosTime(info.LastWriteTime));
                entrywriter.Write(attributes);
                entrywriter.Write(Encoding.UTF8.GetBytes(name));
                entrywriter.Write((byte)0);
                folderoffset += info.Length;
            }
            entrywriter.Flush();

            uint fileoffset = CabFormat.HeaderSize + CabFormat.FolderSize;
            uint dataoffset = fileoffset + (uint)entries.Length;

            // CFHEADER; the cabinet size is filled in at the end.
            writer.Write(CabFormat.Signature);
            writer.Write((uint)0);
            writer.Write((uint)0);                                  // cabinet size
            writer.Write((uint)0);
            writer.Write(fileoffset);
            writer.Write((uint)0);
            writer.Write((byte)3);                                  // version 1.3
            writer.Write((byte)1);
            writer.Write((ushort)1);                                // folders
            writer.Write((ushort)m_files.Count);
            writer.Write((ushort)0);                                // flags
            writer.Write((ushort)0);                                // set id
            writer.Write((ushort)0);                                // index in the set

            // CFFOLDER; the block count is filled in at the end.
            long blockcountposition = CabFormat.HeaderSize + 4;
            writer.Write(dataoffset);
            writer.Write((ushort)0);
            writer.Write(CabFormat.CompressionMsZip);
            writer.Write(entries.ToArray());

            // CFDATA: the files' contents as one stream, cut into 32 KiB blocks.
            byte[] block = new byte[CabFormat.MaxBlockSize];
            byte[] noreserve = new byte[0];
            int blockfill = 0;
            int blockcount = 0;
            foreach (string pathname in m_files)
            {
                using (FileStream input = new FileStream(pathname, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int n;
                    while ((n = input.Read(block, blockfill, block.Length - blockfill)) > 0)
                    {
                        blockfill += n;
                        if (blockfill < block.Length) continue;
                        writeblock(writer, block, blockfill, noreserve);
                        blockcount++;
                        blockfill = 0;
                    }
                }
            }
            if (blockfill > 0)
            {
                writeblock(writer, block, blockfill, noreserve);
                blockcount++;
            }
            if (blockcount > ushort.MaxValue) throw new IOException("Too many data blocks for one folder");

            writer.Flush();
            uint cabinetsize = (uint)stream.Length;
            stream.Seek(8, SeekOrigin.Begin);
            writer.Write(cabinetsize);
            stream.Seek(blockcountposition, SeekOrigin.Begin);
            writer.Write((ushort)blockcount);
            writer.Flush();
            return;
        }

        private static void writeblock(BinaryWriter writer, byte[] block, int count, byte[] reserve)
        {
            byte[] data = CabFormat.MsZipCompress(block, count);
            writer.Write(CabFormat.BlockChecksum(data, data.Length, (ushort)count, reserve));
            writer.Write((ushort)data.Length);
            writer.Write((ushort)count);
            writer.Write(data);
            return;
        }
    }
}
