// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// The catalog of external content types.
    /// </summary>
    public interface IMetadataCatalog
    {
        IEntity GetEntity(string entityNamespace, string entityName);
    }
}
