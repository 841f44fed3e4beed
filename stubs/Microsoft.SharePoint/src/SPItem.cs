// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// An item with field values.
    /// </summary>
    public abstract class SPItem : SPSecurableObject
    {
        public abstract SPFieldCollection Fields { get; }

        public abstract object this[string fieldName] { get; set; }
    }
}
