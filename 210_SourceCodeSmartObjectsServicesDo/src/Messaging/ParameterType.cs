/*
 * Where a parameter goes: cookie, URL segment, header, body or query.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
    public enum ParameterType
    {
        Cookie,
        UrlSegment,
        HttpHeader,
        RequestBody,
        QueryString
    }
}
