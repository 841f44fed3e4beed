/*
 * Creates a new Converter for every call, so each ConvertRequest gets its own instance and
 * RequestType state.
 */
using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;
using SourceCode.PdfConverter.Api.NetworkSecurity;

namespace SourceCode.PdfConverter.Api.Services
{
    public class ConverterFactory : IConverterFactory
    {
        public IConverter GetConverter(IPdfConverter pdfConverter, ConvertRequest convertRequest, INetworkSecurityFilterProvider networkSecurityFilterProvider)
        {
            return new Converter(pdfConverter, convertRequest, networkSecurityFilterProvider);
        }
    }
}
