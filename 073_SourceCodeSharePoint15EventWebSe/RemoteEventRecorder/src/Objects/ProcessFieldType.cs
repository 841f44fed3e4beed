namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// How a process field reaches the started process: as a data field, a hidden field or a value
    /// only shown.
    /// </summary>
    public enum ProcessFieldType
    {
        FIELD,
        DATA,
        Display,
        Hidden,
        String
    }
}
