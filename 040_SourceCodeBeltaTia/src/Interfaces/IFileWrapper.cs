/*
 * Declares file operations as an interface: deleting a file, checking that it exists, opening it
 * for reading, and reading all its text.
 */
using System.IO;
using System.Text;
using System.Web;
using Autofac.Integration.Web;
using Serilog;
using SourceCode.BeltaTia.Services;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.Interfaces
{
    public interface IFileWrapper
    {
        void Delete(string path);
        bool Exists(string path);
        /// <summary>
        /// Returns an open FileStream, which the caller has to dispose.
        /// </summary>
        FileStream OpenRead(string path);
        string ReadAllText(string path);
        string ReadAllText(string path, Encoding encoding);
    }
}
