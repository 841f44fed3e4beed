namespace SourceCode.Install.VariableStore
{
    /// <summary>
    /// Where a variable comes from: set by the installer, read from the environment, or read from the installed
    /// product's database or variable file; and how the install actions treat it: Both (specific to this machine)
    /// and Temporary ones are not written to the database.
    /// </summary>
    public enum VariableType
    {
        Normal,
        Environment,
        InstallerVariable,
        Default,
        Standard,
        Temp,
        Temporary,
        Both,
        User,
        CleanText,
        Resource,
        HostServerManaged,
        Global,
        Generic,
        System,
        /// <summary>
        /// The setup's own state (e.g. [EXECUTION_TYPE]), kept for the run.
        /// </summary>
        Private,
        /// <summary>
        /// Set by the program for the run (e.g. the update's [EXECUTION_TYPE]).
        /// </summary>
        Immutable
    }
}
