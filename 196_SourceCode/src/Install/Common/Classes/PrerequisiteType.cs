namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// What a prerequisite checks: an installed product or the host server database version.
    /// </summary>
    public enum PrerequisiteType
    {
        Installed,
        DBVersion
    }
}
