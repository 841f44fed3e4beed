namespace SourceCode.Configuration.Checklist.Model
{
    /// <summary>
    /// Whether a task checks by itself (and has no repair) or is a check the user carries out.
    /// </summary>
    public enum TaskType
    {
        AutomaticValidateOnly,
        ManualValidation
    }
}
