namespace SourceCode.Forms.Management.Filters
{
    /// <summary>
    /// How a criteria's filter values are converted before they are compared; the forms runtime
    /// service (part 251) asks for none.
    /// </summary>
    public enum CriteriaConversion
    {
        None = 0,
    }
}
