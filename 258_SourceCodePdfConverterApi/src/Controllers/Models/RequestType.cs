/*
 * Kinds of request content; Unknown is the zero default value.
 */
namespace SourceCode.PdfConverter.Api.Controllers.Models
{
    public enum RequestType
    {
        Unknown,
        HTML,
        URL
    }
}
