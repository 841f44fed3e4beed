namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Whether a script that has run before runs again.
    /// </summary>
    public enum RepeatCondition
    {
        Never,
        Always
    }
}
