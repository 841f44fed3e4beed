/*
 * Implements IJsonSerializer with Newtonsoft.Json using default settings, creating a new
 * serializer on each call. The stream methods leave the caller's stream open, so the caller keeps
 * ownership of it and disposes it.
 */
using System.IO;
using System.Text;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public sealed class JsonSerializer : IJsonSerializer
    {
        public T Deserialize<T>(Stream stream)
        {
            // Reads as UTF-8 with byte order mark detection turned off, using an 81920-byte
            // buffer; leaveOpen is true, so disposing the reader leaves the stream open.
            using (var sr = new StreamReader(stream, Encoding.UTF8, false, 81920, true))
            using (var reader = new Newtonsoft.Json.JsonTextReader(sr))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                return serializer.Deserialize<T>(reader);
            }
        }

        public void Serialize<T>(T value, Stream target)
        {
            // UTF8Encoding(false) writes no byte order mark ahead of the JSON. Disposing the
            // writers flushes the JSON into target, and leaveOpen keeps target open afterwards.
            using (var sw = new StreamWriter(target, new UTF8Encoding(false), 81920, true))
            using (var writer = new Newtonsoft.Json.JsonTextWriter(sw))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(writer, value);
            }
        }

        public string SerializeToString<T>(T value)
        {
            using (var sw = new StringWriter())
            using (var writer = new Newtonsoft.Json.JsonTextWriter(sw))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(writer, value);
                return sw.ToString();
            }
        }
    }
}
