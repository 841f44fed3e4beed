namespace SourceCode.Install.Common
{
    /// <summary>
    /// Where a component stands in the install run.
    /// </summary>
    public enum SetupStates
    {
        Unknown,
        Install,
        Installing,
        Installed,
        InstallFailed,
        Update,
        Updating,
        Updated
    }
}
