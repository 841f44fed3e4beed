/*
 * Comparison operators for matching values, including ordinal case-insensitive equality.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    public enum InclusionOperator
    {
        Equals,
        DoesNotEqual,
        Contains,
        BeginsWith,
        EndsWith,
        EqualsOrdinalIgnoreCase
    }
}
