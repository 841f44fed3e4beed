namespace SourceCode.EventBus.Interfaces.Utils
{
    /// <summary>
    /// A resolved policy's PolicyTypeID: conditions run before the actions.
    /// </summary>
    public enum PolicyType
    {
        Condition = 1,
        Action = 2
    }
}
