/*
 * Converts a Mapper to and from binary form with BinaryFormatter, and adds a Base64 text entry
 * point for stored mappings.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.EventBus.Common;

namespace SourceCode.EventBus.Mapping
{
    public class Serialization
    {
        public static Mapper DeSerialize(string data)
        {
            // Text that is not valid Base64 throws FormatException before any deserialization.
            return DeSerialize(Convert.FromBase64String(data));
        }

        public static Mapper DeSerialize(byte[] bufferToRead)
        {
            // Null or empty input yields null rather than an exception.
            if ((bufferToRead == null) || (bufferToRead.Length == 0))
            {
                return null;
            }

            MemoryStream stream = null;
            try
            {
                var bf = new BinaryFormatter();
                stream = new MemoryStream();
                stream.Write(bufferToRead, 0, bufferToRead.Length);
                stream.Seek(0, SeekOrigin.Begin);
                // The cast throws when the stream holds a different type.
                Mapper mapData = (Mapper)bf.Deserialize(stream);
                stream.Close();
                stream.Dispose();
                // Clearing the reference after closing keeps the finally block from disposing
                // again; that block disposes only when an exception skipped these lines.
                stream = null;
                return mapData;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        public static byte[] Serialize(Mapper mapper)
        {
            var binaryFormatter = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            try
            {
                binaryFormatter.Serialize(ms, mapper);
                // ToArray copies the stream's bytes, so the buffer stays valid after disposal.
                byte[] buffer = ms.ToArray();
                ms.Close();
                ms.Dispose();
                ms = null;
                mapper = null;
                return buffer;
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }
            }
        }
    }
}
