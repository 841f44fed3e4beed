namespace SourceCode.Install.Windows
{
    /// <summary>
    /// The Windows releases the installers tell apart.
    /// </summary>
    public enum OSVersion
    {
        Unknown,
        Server2003,
        Vista,
        W2008,
        Windows7,
        W2008R2,
        Windows8,
        Server2012,
        Windows81,
        Server2012R2,
        Windows10,
        Server2016,
        Server2019
    }
}
