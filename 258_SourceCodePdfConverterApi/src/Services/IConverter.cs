using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.PdfConverter.Api.Services
{
    /// <summary>
    /// Converter interface
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Creates a PDF from the PDF Converter content
        /// </summary>
        /// <param name="cancellationToken">A cancellation token representing the pending requests</param>
        /// <returns>Bytes of generated pdf (byte[])</returns>
        Task<byte[]> CreatePdf(CancellationToken cancellationToken = default);
    }
}
