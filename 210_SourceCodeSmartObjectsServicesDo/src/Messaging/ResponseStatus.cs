/*
 * The outcome of a response. Unknown, 0, is the default when unset.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
    public enum ResponseStatus
    {
        Unknown,
        Success,
        Pending,
        Error,
        Unauthorized
    }
}
