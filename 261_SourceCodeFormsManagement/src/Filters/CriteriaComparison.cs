namespace SourceCode.Forms.Management.Filters
{
    /// <summary>
    /// How a criteria's filter values are compared beyond the filter's own operators; the forms
    /// runtime service (part 251) asks for none.
    /// </summary>
    public enum CriteriaComparison
    {
        None = 0,
    }
}
