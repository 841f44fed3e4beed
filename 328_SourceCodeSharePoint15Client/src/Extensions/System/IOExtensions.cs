/*
 * Copies a stream to its end in 4096-byte chunks into memory, closes the source stream and returns
 * the bytes read.
 */
using System.IO;

namespace SourceCode.SharePoint15.Client.Extensions.System
{
  public static class IOExtensions
  {
    public static byte[] StreamFileContent(this Stream stream)
    {
      var buffer = new byte[4096];
      using (var memorystream = new MemoryStream())
      {
        int count;
        while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
        {
          memorystream.Write(buffer, 0, count);
        }
        memorystream.Close();
        stream.Close();

        // ToArray still returns the buffered bytes after the MemoryStream has been closed.
        return memorystream.ToArray();
      }
    }
  }
}
