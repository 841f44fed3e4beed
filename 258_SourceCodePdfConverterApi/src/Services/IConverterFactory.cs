using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using System;

namespace SourceCode.PdfConverter.Api.Services
{
    /// <summary>
    /// Converter Factory
    /// </summary>
    public interface IConverterFactory
    {
        /// <summary>
        /// Gets a converter for the request
        /// </summary>
        /// <param name="pdfConverter">Pdf Converter</param>
        /// <param name="convertRequest">Convert Request</param>
        /// <param name="networkSecurityFilterProvider">Network Security Filter Provider</param>
        IConverter GetConverter(IPdfConverter pdfConverter, ConvertRequest convertRequest, INetworkSecurityFilterProvider networkSecurityFilterProvider);
    }
}
