/*
 * Stream over a new temporary file, opened with no sharing and deleted when the stream is closed.
 */
using SourceCode.IO;
using System.IO;

namespace SourceCode.Deployment.Runtime
{
    internal class TemporaryStream : WrappedStream
    {
        public TemporaryStream() : base(CreateStream())
        {
        }

        private static Stream CreateStream()
        {
            return new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        }
    }
}
