/*
 * Abstracts converting values to JSON strings or streams, and reading them back from streams.
 */
using System.IO;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public interface IJsonSerializer
    {
        string SerializeToString<T>(T value);
        void Serialize<T>(T value, Stream target);
        T Deserialize<T>(Stream stream);
    }
}
