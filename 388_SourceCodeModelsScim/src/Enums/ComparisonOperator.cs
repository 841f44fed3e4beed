/*
 * Operators a filter can apply, held in IFilter.FilterOperator; only the member name is defined
 * here, not how it is evaluated.
 */
namespace SourceCode.Models.Scim.Enums
{
    /// <summary>
    /// Represents the comparison operator used within a filter.
    /// </summary>
    public enum ComparisonOperator
    {
        Equals,
        NotEquals,
        Contains,
        StartsWith,
        EndsWith,
        Present,
        GreaterThan,
        EqualOrGreaterThan,
        LessThan,
        EqualOrLessThan,
        Includes
    }
}
