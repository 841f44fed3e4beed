/*
 * One part of a multipart body, with its disposition, content type and encoding, written to a
 * stream under a given boundary.
 */
using System.IO;
using System.Net.Mime;
using System.Text;

namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IMultipartContent
    {
        void WriteToSteam(string boundary, Stream stream);
        ContentDisposition ContentDisposition { get; set; }
        ContentType ContentType { get; set; }
        Encoding Encoding { get; set; }
    }
}
