/*
 * Two sort orders; Ascending is 0 and so the default value.
 */
namespace SourceCode.Authorization.Filters
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
