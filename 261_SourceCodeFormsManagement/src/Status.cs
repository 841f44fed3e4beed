namespace SourceCode.Forms.Management
{
    /// <summary>
    /// The state a query's criteria restrict the items to; NA restricts none.
    /// </summary>
    public enum Status
    {
        NA = 0,
    }
}
