namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// Returns the output of "dotnet --list-{list}" for the given platform.
    /// </summary>
    public delegate string DotNetCoreVersionGetter(string list, OSArchitecture targetArch);
}
