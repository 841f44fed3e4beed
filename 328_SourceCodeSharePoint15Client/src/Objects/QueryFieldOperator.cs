namespace SourceCode.SharePoint15.Client.Objects
{
    /// <summary>
    /// How a query field's value is compared.
    /// </summary>
    public enum QueryFieldOperator
    {
        Equals,
        NotEquals,
        StartsWith,
        EndsWith,
        Contains,
        Equal = Equals,
        And
    }
}
