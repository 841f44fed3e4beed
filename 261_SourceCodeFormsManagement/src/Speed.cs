namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Where a query's criteria read from; the forms runtime service (part 251) reads the live data.
    /// </summary>
    public enum Speed
    {
        Realtime = 0,
    }
}
