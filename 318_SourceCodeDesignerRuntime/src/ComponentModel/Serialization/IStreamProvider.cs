using System.IO;

namespace SourceCode.Designer.ComponentModel.Serialization
{
    /// <summary>
    /// Where solutions and their items are stored, one stream per identifier.
    /// </summary>
    public interface IStreamProvider
    {
        /// <summary>
        /// The item's stream, or null when mode is Open and no stream is stored under the identifier.
        /// </summary>
        Stream OpenStream(string id, FileMode mode);

        /// <summary>
        /// A new, empty stream under the identifier, replacing any stored one.
        /// </summary>
        Stream CreateStream(string id);
    }
}
