using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.Designer.ComponentModel.Serialization
{
    /// <summary>
    /// Serializes solutions and items in the binary form of the runtime's serialization, which the
    /// [Serializable] and ISerializable model classes are written for.
    /// </summary>
    public class LocalFileSerializer : ISerializer
    {
        public void Serialize(object graph, Stream stream)
        {
            new BinaryFormatter().Serialize(stream, graph);
        }

        public object Deserialize(Stream stream)
        {
            return new BinaryFormatter().Deserialize(stream);
        }
    }
}
