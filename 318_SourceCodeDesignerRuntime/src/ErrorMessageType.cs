/*
 * Three message severities, each bound to a fixed numeric code.
 */
namespace SourceCode.Designer.Runtime
{
    internal enum ErrorMessageType
    {
        Debug = 23100,
        Info = 23101,
        Error = 23102
    };
}
