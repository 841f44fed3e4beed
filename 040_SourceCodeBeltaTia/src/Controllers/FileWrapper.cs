/*
 * Puts File.Exists behind IFileWrapper so GetResourceInfo can take a substitute existence check.
 */
namespace SourceCode.BeltaTia.Controllers
{
    using System.IO;

    public interface IFileWrapper
    {
        bool Exists(string filePath);
    }

    public class FileWrapper : IFileWrapper
    {
        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
