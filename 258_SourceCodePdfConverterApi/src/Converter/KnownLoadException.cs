/*
 * Thrown by the converter for an unresolved host, an aborted load, a page-load timeout and a
 * ready-check timeout.
 */
using System;
using Serilog;

namespace SourceCode.PdfConverter.Api.Converter
{
    public class KnownLoadException : Exception
    {
        public KnownLoadException(string message) : base(message) { }
        public KnownLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
