/*
 * Comparison operators available to the ADO filters passed to list execution.
 */
namespace SourceCode.Client.SmartObjects.Model
{
    public enum AdoComparisonOperator
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo
    }
}
