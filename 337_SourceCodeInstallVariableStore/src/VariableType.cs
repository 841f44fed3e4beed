namespace SourceCode.Install.VariableStore
{
    /// <summary>
    /// Where a variable comes from: set by the installer, read from the environment, or read from the installed
    /// product's database or variable file.
    /// </summary>
    public enum VariableType
    {
        Normal,
        Environment,
        InstallerVariable
    }
}
