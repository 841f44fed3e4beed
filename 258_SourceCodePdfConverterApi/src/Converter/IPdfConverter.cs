/*
 * Contract for turning a URL or an HTML string into PDF bytes, with an optional base URL.
 */
using System.Threading.Tasks;

namespace SourceCode.PdfConverter.Api.Converter
{
    public interface IPdfConverter
    {
        bool ScriptsEnabled { get; set; }
        int ConversionDelay { get; set; }
        Task<byte[]> GetPdfBytesFromUrl(string url, string baseUrl = null);
        Task<byte[]> GetPdfBytesFromHtmlString(string html, string baseUrl = null);
    }
}
