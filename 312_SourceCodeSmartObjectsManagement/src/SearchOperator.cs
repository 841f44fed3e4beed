namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// How a search text is compared to the chosen name; sent to the server by name.
    /// </summary>
    public enum SearchOperator
    {
        StartsWith,
        EndsWith,
        Contains,
        NotEqual,
        Equal
    }
}
