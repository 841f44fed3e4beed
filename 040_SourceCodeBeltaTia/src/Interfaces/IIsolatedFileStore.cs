/*
 * Declares a file store addressed by file name. It can report a file's MIME type, check that a
 * file exists, write bytes or text, delete a file, and return a file's content as bytes.
 */
using System.Web;
using Autofac.Integration.Web;
using SourceCode.WebDesigner.Logging;
using Serilog;
using Serilog.Events;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.BeltaTia.Interfaces
{
    public interface IIsolatedFileStore
    {
        string GetMimeType(string filename);
        bool FileExists(string filename);
        void Write(string filename, byte[] content);
        void Write(string filename, string content);
        void Delete(string filename);
        byte[] GetContent(string filename);
    }
}
