#region Using Directives
using System;
using System.IO;
using System.Xml.Serialization;
#endregion
namespace EldaRix
{
    /// <summary>
    /// A class to help serialise & deserialise internal objects to and from an external XML file.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class XmlFiler<T>
    {
        /// <summary>
        /// Given a filename for an XML file, create a new object of type T and populate
        /// it with the contents of the XML.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static T Read(string filename)
        {
            T t;
            try
            {
                // FileMode.Open throws when the file is missing. Any failure returns default(T),
                // the same as malformed XML.
                Stream stream = System.IO.File.Open(filename, FileMode.Open);

                if (stream == null)
                {
                    return default(T);
                }

                t = XmlFiler<T>.Read( stream );
                stream.Close();

            }
            catch( Exception )
            {
                return default( T );
            }
            return t;
        }
        /// <summary>
        /// Given an XML input stream, create a new object of type T and populate
        /// it with the contents of the XML.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T Read(Stream stream)
        {
            try
            {
                if (stream == null)
                {
                    return default(T);
                }

                // The stream is left open; the caller owns it.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                // Deserialize reads from the stream's current position.
                Object oResult = xmlSerializer.Deserialize(stream);

                return (T)oResult;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Given an XML input stream, Serialise the contents of the object
        /// then write an XML file.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static bool Write(Stream stream, T source)
        {
            try
            {
                if (stream == null)
                {
                    return false;
                }

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                // Any serialiser exception becomes false. Part of the XML may already have been
                // written.
                xmlSerializer.Serialize(stream, source);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Given a filename for an XML file, Serialise the contents of the object
        /// then write an XML file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool Write(string filename, T source)
        {
            
            bool result = false;

            try
            {
                // FileMode.Create truncates an existing file before writing.
                Stream stream = System.IO.File.Open(filename, FileMode.Create);

                if (stream == null)
                {
                    return false;
                }

                result = XmlFiler<T>.Write(stream, source);

                stream.Close();

            }
            catch (Exception)
            {
                return false;
            }
            return result;
        }
    }
}
