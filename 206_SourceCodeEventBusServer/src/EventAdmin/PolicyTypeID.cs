namespace SourceCode.EventBus.EventAdmin
{
    /// <summary>
    /// Which list of a custom event a policy mapping is stored in.
    /// </summary>
    public enum PolicyTypeID
    {
        ConditionalPolicy = 1,
        ActionPolicy = 2
    }
}
