/*
 * Internal enum of five values with implicit numbers, from Endpoint at 0 through HttpHeader at 4.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.OData.Enums
{
    internal enum CustomPropertyType
    {
        Endpoint,
        NamedResource,
        MediaResource,
        QueryOptions,
        HttpHeader
    }
}
