namespace SourceCode.Install.Windows
{
    /// <summary>
    /// Whether Windows is a client (workstation) or a server edition.
    /// </summary>
    public enum OSProductType
    {
        Workstation,
        Server
    }
}
