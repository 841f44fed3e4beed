/*
 * An ArgumentException subtype with message and inner-exception constructors, so callers can catch
 * these argument errors apart from others.
 */
using System;
using Serilog;

namespace SourceCode.PdfConverter.Api.Converter
{
    public class KnownArgumentException : ArgumentException
    {
        public KnownArgumentException(string message) : base(message) { }
        public KnownArgumentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
