namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// One named value that identifies an item of an item reference.
    /// </summary>
    public class ItemReferenceItemProperty
    {
        public ItemReferenceItemProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
