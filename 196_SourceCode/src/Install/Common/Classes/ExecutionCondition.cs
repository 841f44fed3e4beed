namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// When a script runs against the configuration.
    /// </summary>
    public enum ExecutionCondition
    {
        PreConfig,
        PreCondition,
        PostCondition
    }
}
