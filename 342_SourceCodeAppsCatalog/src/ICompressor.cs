/*
 * Abstracts a stream codec: EncodingType names it, and both operations read source and write
 * destination asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace SourceCode.Apps.Catalog
{
    public interface ICompressor
    {
        string EncodingType { get; }

        Task Compress(Stream source, Stream destination);

        Task Decompress(Stream source, Stream destination);
    }
}
