namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// The platform a dependency is checked for.
    /// </summary>
    public enum OSArchitecture
    {
        _32Bit,
        _64Bit
    }
}
