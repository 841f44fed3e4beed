using System.IO;

namespace SourceCode.Designer.ComponentModel.Serialization
{
    /// <summary>
    /// Writes solutions and their items to streams and reads them back.
    /// </summary>
    public interface ISerializer
    {
        void Serialize(object graph, Stream stream);

        object Deserialize(Stream stream);
    }
}
