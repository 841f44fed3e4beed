/*
 * The values match the OpenAPI 2.0 collectionFormat options for array parameters.
 */
#pragma warning disable CA1008, SA1600, CS1591
namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public enum CollectionFormat
    {
        csv,
        ssv,
        tsv,
        pipes,
        multi,
    }
}
