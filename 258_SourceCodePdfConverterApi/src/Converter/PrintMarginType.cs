using System;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Type of print margin
    /// </summary>
    public enum PrintMarginType
    {
        /// <summary>
        /// Names are parsed by name into CefPdfPrintMarginType, so they must match it.
        /// </summary>
        Default,
        /// <summary>
        /// No margin
        /// </summary>
        None,
        Minimum,
        /// <summary>
        /// Custom margins in all sides
        /// </summary>
        Custom
    }
}
