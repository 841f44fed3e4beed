using System.Collections.Generic;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// One item of an item reference, named by its properties.
    /// </summary>
    public class ItemReferenceItem
    {
        public List<ItemReferenceItemProperty> Properties { get; } = new List<ItemReferenceItemProperty>();
    }
}
