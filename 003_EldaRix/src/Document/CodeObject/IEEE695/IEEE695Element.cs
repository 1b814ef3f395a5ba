/*
 * Base class for elements read from an IEEE-695 object file, keyed by name so they can be held in
 * string-keyed collections. Setting Key renames the element and raises KeyChanged with the old
 * name. Protected helpers read bytes, length-prefixed id strings, variable-length numbers and
 * file-offset records from a BinaryReader, and turn read or seek failures into a ReadException
 * carrying a ReadResult code. Dump(string) opens a file and hands it to the virtual
 * Dump(StreamWriter), which writes nothing unless a subclass overrides it.
 */
using System;
using System.IO;
using System.Text;

using EldaRix.Collections;

namespace EldaRix.Document.CodeObject.IEEE695
{
    public abstract class IEEE695Element : IStringKeyedObject
    {
        #region IStringKeyedObject

        public event IStringKeyedObjectKeyChangeHandler KeyChanged;
        public string Key
        {
            get { return Name; }
            set
            {
                // The old name is captured before assignment so handlers receive the previous key.
                string OldName = Name;
                Name           = value;
                if (KeyChanged != null)
                {
                    KeyChanged(OldName);
                }
            }
        }

        #endregion

        #region Definitions

        public IEEE695Element(IEEE695Element parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// readidstring rejects any id string whose length byte exceeds this value.
        /// </summary>
        public int MaxIdStringLength = 127;

        public string       Name   { get; protected set; }
        public IEEE695Element Parent { get; protected set; }

        #endregion

        #region Helpers

        /// <summary>
        /// Any exception from ReadByte, including end of stream, is reported as FailedRead.
        /// </summary>
        protected byte readbyte(BinaryReader reader)
        {
            try
            {
                byte b = reader.ReadByte();
                return b;
            }
            catch
            {
                throw new ReadException(ReadResult.FailedRead);
            }
        }

        /// <summary>
        /// Reads one length byte, then that many bytes, each cast directly to a char with no
        /// encoding. For example, length 3 followed by 'A','B','C' gives "ABC".
        /// </summary>
        protected string readidstring(BinaryReader reader)
        {
            byte length = readbyte(reader);
            if (length > MaxIdStringLength)
            {
                throw new ReadException(ReadResult.IdStringInvalid);
            }
            StringBuilder b = new StringBuilder();
            for (byte i = 0; i < length; i++)
            {
                b.Append((char)readbyte(reader));
            }
            return b.ToString();
        }

        /// <summary>
        /// A size byte of 0 to 127 is itself the value. Above 127, the low seven bits count the
        /// big-endian bytes that follow. For example, 0x82 then 0x01 0x2C gives count 2, so the
        /// value is 0x01 &lt;&lt; 8 plus 0x2C, which is 300. A size byte of 0x80 gives 0 and reads
        /// no bytes.
        /// </summary>
        protected T readvarnumeric<T>(BinaryReader reader, byte size) where T : IConvertible
        {
            if (size <= 127)
            {
                return (T)Convert.ChangeType(size, typeof(T));
            }
            size &= 127;
            //spec numbers 1-4, zero is not assumed to be unused
            if (size > 4)
            {
                throw new ReadException(ReadResult.InvalidVarNumberSize);
            }
            // A uint holds at most four bytes, which matches the limit checked above.
            uint b = 0;
            for (byte i = 0; i < size; i++)
            {
                b <<= 8;
                b  += readbyte(reader);
            }
            return (T)Convert.ChangeType(b, typeof(T));
        }

        protected T readvarnumeric<T>(BinaryReader reader) where T : IConvertible
        {
            byte size = readbyte(reader);
            return readvarnumeric<T>(reader, size);
        }

        /// <summary>
        /// Callers that have already consumed the marker byte pass it in. Otherwise it is read
        /// here. The record must start 0xE2 0xD7, followed by a type byte and a variable-length
        /// offset.
        /// </summary>
        protected uint readfileoffset(BinaryReader reader, byte? marker, out byte type)
        {
            if (marker == null)
            {
                marker = readbyte(reader);
            }
            if (marker != 0xe2)
            {
                throw new ReadException(ReadResult.InvalidMarker);
            }
            byte b = readbyte(reader);
            if (b != 0xd7)
            {
                throw new ReadException(ReadResult.InvalidMarker);
            }
            type = readbyte(reader);
            return readvarnumeric<uint>(reader);
        }

        protected void seekto(BinaryReader reader, uint offset)
        {
            try
            {
                // The offset is measured from the start of the stream, and any failure becomes
                // FileSeekFail.
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            }
            catch
            {
                throw new ReadException(ReadResult.FileSeekFail);
            }
        }

        #endregion

        #region IDump

        public virtual void Dump(StreamWriter writer) { }

        /// <summary>
        /// If the file cannot be created, the method returns without writing anything.
        /// </summary>
        public void Dump(string pathname)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(File.Create(pathname));
            }
            catch
            {
                return;
            }
            Dump(sw);
            sw.Flush();
            sw.Close();
        }

        #endregion

        public enum ReadResult
        {
            Success,
            InvalidParams,
            FileNotOpened,
            InvalidSignature,
            FailedRead,
            IdStringInvalid,
            MAUSizeNoSupport,
            InvalidMarker,
            InvalidVarNumberSize,
            FileSeekFail,
            InvalidDebugBlockType,
            UnknownFileOffset,
            SymbolMergeOnDifferentKeys,
            UnsupportedSymbolAttribute,
            DataFeatureNotSupported
        }

        /// <summary>
        /// Carries the ReadResult code describing why reading stopped.
        /// </summary>
        public class ReadException : Exception
        {
            public ReadResult Result { get; protected set; }
            public ReadException(ReadResult result)
            {
                Result = result;
            }
        }
    }
}
