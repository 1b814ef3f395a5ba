using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EldaRix.Compression.Cabinet
{
    /// <summary>
    /// Details of a cabinet, handed to CabDecompressor.IsCabinetFile. No caller reads any of them,
    /// so it holds none.
    /// </summary>
    public class FdiCabinetInfo
    {
    }

    /// <summary>
    /// Reads Microsoft Cabinet files, in the manner of the Windows FDI interface: for every file
    /// in the cabinet NotifyCopyFile asks where to put it (Result is a CabIO handle, 0 to skip
    /// the file, -1 to stop), the file is written into that handle, and NotifyCloseFile then
    /// closes the handle (Result 0 stops). Stored and MSZIP folders are read; a cabinet that is
    /// part of a set spanning several cabinets is not.
    /// </summary>
    public class CabDecompressor
    {
        public event NotifyEventHandler NotifyCopyFile;
        public event NotifyEventHandler NotifyCloseFile;

        private class CabFolder
        {
            public long DataOffset;
            public int BlockCount;
            public ushort Compression;
        }

        private class CabFile
        {
            public uint Size;
            public uint FolderOffset;
            public ushort FolderIndex;
            public ushort Date;
            public ushort Time;
            public ushort Attributes;
            public string Name;
        }

        private ushort m_flags;
        private int m_datareserve;
        private List<CabFolder> m_folders;
        private List<CabFile> m_files;

        public CabDecompressor()
        {
        }

        /// <summary>
        /// True when the file starts with a readable cabinet header. A missing or unreadable file
        /// gives false.
        /// </summary>
        public bool IsCabinetFile(string cabpathname, FdiCabinetInfo info)
        {
            try
            {
                using (FileStream stream = new FileStream(cabpathname, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return readheader(new BinaryReader(stream), false);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts the files through the two notifications. Returns false when the cabinet cannot
        /// be read, its data is corrupt, or a notification stops the extraction.
        /// </summary>
        public bool ExtractFiles(string cabpathname)
        {
            FileStream stream;
            try
            {
                stream = new FileStream(cabpathname, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                return false;
            }
            using (stream)
            {
                CabFolderReader reader = null;
                int readerfolder = -1;
                try
                {
                    if (readheader(new BinaryReader(stream), true) == false) return false;
                    foreach (CabFile file in m_files)
                    {
                        NotifyEventArgs copy = new NotifyEventArgs(file.Name, IntPtr.Zero, file.Date, file.Time, file.Attributes);
                        if (NotifyCopyFile != null) NotifyCopyFile(this, copy);
                        if (copy.Result == -1) return false;
                        if (copy.Result == 0) continue;

                        IntPtr handle = new IntPtr(copy.Result);
                        Stream output = CabIO.GetStream(handle);
                        if (output == null) return false;
                        bool written = false;
                        try
                        {
                            if (file.FolderIndex >= m_folders.Count) return false;
                            // Files of a folder lie one after another in its data, so the reader
                            // is reused while the files come in order.
                            if ((reader == null) || (readerfolder != file.FolderIndex) || (reader.Position > file.FolderOffset))
                            {
                                CabFolder folder = m_folders[file.FolderIndex];
                                reader = new CabFolderReader(stream, folder.DataOffset, folder.BlockCount, folder.Compression, m_datareserve);
                                readerfolder = file.FolderIndex;
                            }
                            reader.Skip(file.FolderOffset - reader.Position);
                            reader.CopyTo(output, file.Size);
                            written = true;
                        }
                        finally
                        {
                            if (written == false)
                            {
                                int ferr = 0;
                                CabIO.FileClose(handle, ref ferr, null);
                            }
                        }

                        NotifyEventArgs close = new NotifyEventArgs(file.Name, handle, file.Date, file.Time, file.Attributes);
                        if (NotifyCloseFile == null)
                        {
                            int ferr = 0;
                            CabIO.FileClose(handle, ref ferr, null);
                            continue;
                        }
                        NotifyCloseFile(this, close);
                        if (close.Result == 0) return false;
                    }
                    return true;
                }
                catch (Exception)
                {
                    // A corrupt or cut-short cabinet ends the extraction, as it does in FDI.
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads CFHEADER and, with all set, the CFFOLDER and CFFILE entries after it.
        /// </summary>
        private bool readheader(BinaryReader reader, bool all)
        {
            if (reader.BaseStream.Length < CabFormat.HeaderSize) return false;
            if (reader.ReadUInt32() != CabFormat.Signature) return false;
            reader.ReadUInt32();                                    // reserved
            uint cabinetsize = reader.ReadUInt32();
            reader.ReadUInt32();                                    // reserved
            uint fileoffset = reader.ReadUInt32();
            reader.ReadUInt32();                                    // reserved
            reader.ReadByte();                                      // minor version
            byte major = reader.ReadByte();
            ushort nfolders = reader.ReadUInt16();
            ushort nfiles = reader.ReadUInt16();
            m_flags = reader.ReadUInt16();
            reader.ReadUInt16();                                    // set id
            reader.ReadUInt16();                                    // index in the set
            if ((major != 1) || (cabinetsize < CabFormat.HeaderSize)) return false;
            if (all == false) return true;
            if ((m_flags & (CabFormat.FlagPrevCabinet | CabFormat.FlagNextCabinet)) != 0) return false;

            int folderreserve = 0;
            m_datareserve = 0;
            if ((m_flags & CabFormat.FlagReservePresent) != 0)
            {
                ushort headerreserve = reader.ReadUInt16();
                folderreserve = reader.ReadByte();
                m_datareserve = reader.ReadByte();
                reader.BaseStream.Seek(headerreserve, SeekOrigin.Current);
            }

            m_folders = new List<CabFolder>();
            for (int i = 0; i < nfolders; i++)
            {
                CabFolder folder = new CabFolder();
                folder.DataOffset = reader.ReadUInt32();
                folder.BlockCount = reader.ReadUInt16();
                folder.Compression = (ushort)(reader.ReadUInt16() & CabFormat.CompressionMask);
                reader.BaseStream.Seek(folderreserve, SeekOrigin.Current);
                m_folders.Add(folder);
            }

            reader.BaseStream.Seek(fileoffset, SeekOrigin.Begin);
            m_files = new List<CabFile>();
            for (int i = 0; i < nfiles; i++)
            {
                CabFile file = new CabFile();
                file.Size = reader.ReadUInt32();
                file.FolderOffset = reader.ReadUInt32();
                file.FolderIndex = reader.ReadUInt16();
                file.Date = reader.ReadUInt16();
                file.Time = reader.ReadUInt16();
                file.Attributes = reader.ReadUInt16();
                file.Name = readname(reader, (file.Attributes & CabFormat.AttribNameIsUtf) != 0);
                m_files.Add(file);
            }
            return true;
        }

        private static string readname(BinaryReader reader, bool utf8)
        {
            List<byte> name = new List<byte>();
            byte b;
            while ((b = reader.ReadByte()) != 0)
            {
                name.Add(b);
            }
            Encoding encoding = utf8 ? Encoding.UTF8 : Encoding.GetEncoding(28591);
            return encoding.GetString(name.ToArray());
        }
    }

    /// <summary>
    /// The uncompressed data of one folder, read block by block.
    /// </summary>
    internal class CabFolderReader
    {
        private Stream m_stream;
        private long m_nextblock;
        private int m_blocksleft;
        private ushort m_compression;
        private int m_datareserve;
        private byte[] m_block;
        private int m_blockpos;
        private byte[] m_history;

        public long Position { get; private set; }

        public CabFolderReader(Stream stream, long dataoffset, int blockcount, ushort compression, int datareserve)
        {
            if ((compression != CabFormat.CompressionNone) && (compression != CabFormat.CompressionMsZip))
            {
                throw new InvalidDataException("Cabinet folder compression " + compression + " is not supported");
            }
            m_stream = stream;
            m_nextblock = dataoffset;
            m_blocksleft = blockcount;
            m_compression = compression;
            m_datareserve = datareserve;
            m_block = new byte[0];
            m_blockpos = 0;
            m_history = new byte[0];
            Position = 0;
        }

        public void Skip(long count)
        {
            copy(null, count);
            return;
        }

        public void CopyTo(Stream output, long count)
        {
            copy(output, count);
            return;
        }

        private void copy(Stream output, long count)
        {
            while (count > 0)
            {
                if (m_blockpos == m_block.Length) readblock();
                int n = (int)Math.Min(count, m_block.Length - m_blockpos);
                if (output != null) output.Write(m_block, m_blockpos, n);
                m_blockpos += n;
                Position += n;
                count -= n;
            }
            return;
        }

        private void readblock()
        {
            if (m_blocksleft <= 0) throw new EndOfStreamException("Cabinet folder ends before its files do");
            m_stream.Seek(m_nextblock, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(m_stream);
            uint checksum = reader.ReadUInt32();
            ushort compressed = reader.ReadUInt16();
            ushort uncompressed = reader.ReadUInt16();
            byte[] reserve = reader.ReadBytes(m_datareserve);
            byte[] data = reader.ReadBytes(compressed);
            if ((reserve.Length != m_datareserve) || (data.Length != compressed)) throw new EndOfStreamException("Cabinet data block is cut short");
            // A checksum of 0 means none was computed.
            if ((checksum != 0) && (checksum != CabFormat.BlockChecksum(data, compressed, uncompressed, reserve)))
            {
                throw new InvalidDataException("Cabinet data block checksum does not match");
            }
            m_nextblock = m_stream.Position;
            m_blocksleft--;

            if (m_compression == CabFormat.CompressionNone)
            {
                if (compressed != uncompressed) throw new InvalidDataException("Stored cabinet data block sizes differ");
                m_block = data;
            }
            else
            {
                m_block = CabFormat.MsZipDecompress(data, compressed, uncompressed, m_history);
                // Keep the last 32 KiB of the folder's data for the next block to refer back to.
                int keep = Math.Min(CabFormat.MaxBlockSize, m_history.Length + m_block.Length);
                byte[] history = new byte[keep];
                int fromblock = Math.Min(keep, m_block.Length);
                Array.Copy(m_history, m_history.Length - (keep - fromblock), history, 0, keep - fromblock);
                Array.Copy(m_block, m_block.Length - fromblock, history, keep - fromblock, fromblock);
                m_history = history;
            }
            m_blockpos = 0;
            if (m_block.Length == 0) throw new InvalidDataException("Empty cabinet data block");
            return;
        }
    }
}
