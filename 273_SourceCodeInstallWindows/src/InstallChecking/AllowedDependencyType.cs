namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// The kinds of dependency InstallChecker.DependencyMet can check.
    /// </summary>
    public enum AllowedDependencyType
    {
        DotNetFramework,
        OperatingSystem,
        Application,
        Component,
        ApplicationWithVersion,
        DotNetCore,
        IIS,
        IISComponent,
        PowerShell,
        Debug,
        VisualStudio
    }
}
