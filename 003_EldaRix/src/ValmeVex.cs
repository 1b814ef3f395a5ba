using System;
using System.IO;

namespace EldaRix
{
    /// <summary>
    /// Provides methods to Encrypt and decrypt files and buffers
    /// </summary>
    public class ValmeVex
    {
        /// <summary>
        /// Encrypt the bytes in the passed buffer
        /// </summary>
        /// <param name="data">data buffer</param>
        /// <param name="offset">offset into the buffer for the start of the data to encrypt</param>
        /// <param name="nbytes">number of bytes to encrypt</param>
        public static void EncryptBytes(byte[] data, int offset, int nbytes)
        {
            // Negative nbytes skips the loop. Each byte is transformed on its own, so data can be
            // processed in chunks of any size with the same result.
            if ((data == null) || (nbytes == 0) || ((offset < 0) || ((offset + nbytes) > data.Length)))
                return;

            for (int i = 0; i < nbytes; i++)
            {
                byte b = data[offset + i];
                // Invert, then move every bit two places up, wrapping bits 6 and 7 to bits 0 and
                // 1. Example: 0x01 inverts to 0xFE and rotates to 0xFB.
                b = (byte)~b;
                byte newb = 0;
                newb |= (byte)(((b & 0x01) == 0x01) ? 4  : 0);
                newb |= (byte)(((b & 0x02) == 0x02) ? 8  : 0);
                newb |= (byte)(((b & 0x04) == 0x04) ? 16 : 0);
                newb |= (byte)(((b & 0x08) == 0x08) ? 32 : 0);
                newb |= (byte)(((b & 0x10) == 0x10) ? 64 : 0);
                newb |= (byte)(((b & 0x20) == 0x20) ? 128: 0);
                newb |= (byte)(((b & 0x40) == 0x40) ? 1  : 0);
                newb |= (byte)(((b & 0x80) == 0x80) ? 2  : 0);
                data[offset + i] = newb;
            }
        }

        /// <summary>
        /// Decrypt the bytes in the passed buffer
        /// </summary>
        /// <param name="data">data buffer</param>
        /// <param name="offset">offset into the buffer for the start of the data to decrypt</param>
        /// <param name="nbytes">number of bytes to decrypt</param>
        public static void DecryptBytes(byte[] data, int offset, int nbytes)
        {

            if ((data == null) || (nbytes == 0) || ((offset < 0) || ((offset + nbytes) > data.Length)))
                return;

            for (int i = 0; i < nbytes; i++)
            {
                byte b = data[offset + i];
                byte newb = 0;
                // This is the exact inverse of EncryptBytes: rotate two places down, then invert.
                // So 0xFB gives 0xFE and then 0x01.
                newb |= (byte)(((b & 0x04) == 0x04) ? 1  : 0);
                newb |= (byte)(((b & 0x08) == 0x08) ? 2  : 0);
                newb |= (byte)(((b & 0x10) == 0x10) ? 4  : 0);
                newb |= (byte)(((b & 0x20) == 0x20) ? 8  : 0);
                newb |= (byte)(((b & 0x40) == 0x40) ? 16 : 0);
                newb |= (byte)(((b & 0x80) == 0x80) ? 32 : 0);
                newb |= (byte)(((b & 0x01) == 0x01) ? 64 : 0);
                newb |= (byte)(((b & 0x02) == 0x02) ? 128: 0);
                newb = (byte)~newb;
                data[offset + i] = newb;
            }
        }
        /// <summary>
        /// Decrypt the file passed by name
        /// </summary>
        /// <param name="pathname">full path to the file to decrypt</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool DecryptFile(String pathname)
        {
            try
            {
                int size;
                FileStream f = File.Open(pathname, FileMode.Open, FileAccess.ReadWrite);
                byte[] data = new byte[65536];
                // Read may return fewer bytes than asked. size is the actual count, and the seek
                // and write use it.
                while ((size = f.Read(data, 0, 65536)) > 0)
                {
                    // Step back over the bytes just read so the write overwrites them in place and
                    // leaves the position at the next unread byte.
                    f.Seek(-1 * size, SeekOrigin.Current);
                    DecryptBytes(data, 0, size);
                    f.Write(data, 0, size);
                }
                f.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypt the file passed by name
        /// </summary>
        /// <param name="pathname">full path to the file to encrypt</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool EncryptFile(String pathname)
        {
            try
            {
                int size;
                // A missing or locked file throws here and returns false. The transform is not its
                // own inverse, so running this twice does not restore the file.
                FileStream f = File.Open(pathname, FileMode.Open, FileAccess.ReadWrite);
                byte[] data = new byte[65536];

                while ((size = f.Read(data, 0, 65536)) > 0)
                {
                    f.Seek(-1 * size, SeekOrigin.Current);
                    EncryptBytes(data, 0, size);
                    f.Write(data, 0, size);
                }
                f.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Decrypt all of the files in the passed folder
        /// </summary>
        /// <param name="folder">full pathname to the folder containing the files to decrypt</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool DecryptFilesInFolder(String folder)
        {
            if (!Directory.Exists(folder))
                return false;

            bool ret = true;
            // Only the top folder is scanned; subfolders are left alone.
            String[] files = Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly);
            foreach (String file in files)
            {
                // The &= operator evaluates both sides, so every file is attempted even after a
                // failure. The result is false if any file failed, and true for an empty folder.
                ret &= DecryptFile(file);
            }
            return ret;
        }

        /// <summary>
        /// Encrypt all of the files in the passed folder
        /// </summary>
        /// <param name="folder">full pathname to the folder containing the files to encrypt</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool EncryptFilesInFolder(String folder)
        {
            if (!Directory.Exists(folder))
                return false;

            bool ret = true;
            String[] files = Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly);
            foreach (String file in files)
            {
                // As with decryption, every file is attempted, and one failure makes the result
                // false.
                ret &= EncryptFile(file);
            }
            return ret;
        }
    }
}
