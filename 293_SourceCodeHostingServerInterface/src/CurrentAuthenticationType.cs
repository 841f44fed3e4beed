namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Specify the type of authentication used by the Current credential set.
    /// </summary>
    public enum CurrentAuthenticationType : ushort
    {
        /// <summary>
        /// Members after the first take 2 to 6 in order, so inserting one shifts the values of
        /// those after it.
        /// </summary>
        WindowsIdentity = 1,
        PassThrough,
        ClaimsIdentity,
        Native,
        ConStr,
        Other
    }
}
