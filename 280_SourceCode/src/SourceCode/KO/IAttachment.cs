/*
 * Describes a named file with a size whose content is read through a returned stream, plus shared
 * metadata.
 */
using System.IO;

namespace SourceCode.KO
{
    public interface IAttachment : IMetaData
    {
        string FileName { get; }
        long FileSize { get; }

        Stream GetFile();
    }
}
