namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// The scope data is protected in; the value is passed as the protection flags.
    /// </summary>
    public enum DataProtectionKeyType
    {
        User = 0,
        Machine = 4
    }
}
