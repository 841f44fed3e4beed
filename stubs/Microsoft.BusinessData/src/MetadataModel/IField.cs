// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// A field of a view.
    /// </summary>
    public interface IField
    {
        string Name { get; }
    }
}
