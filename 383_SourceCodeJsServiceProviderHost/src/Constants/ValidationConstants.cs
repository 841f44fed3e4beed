/*
 * Holds the JS file size limit, its display text, and a default memory limit.
 */
namespace SourceCode.JsServiceProvider.Host.Constants;

internal static class ValidationConstants
{
    public const int MaxJsFileSize = 5000000;

    public const string MaxJsFileSizeString = "5 Million";

    public const int DefaultMemoryLimit = -1;
}
