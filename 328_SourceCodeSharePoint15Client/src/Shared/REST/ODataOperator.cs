namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// The comparisons an OData $filter is built from.
    /// </summary>
    public enum ODataOperator
    {
        Equals,
        NotEquals,
        GreaterThan,
        GreaterOrEqual,
        LessThan,
        LessThanOrEqual,
        StartsWith,
        EndsWith,
        SubstringOf,
        NotSubStringOf,
        IsNull,
        IsNotNull
    }
}
