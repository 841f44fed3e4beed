// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// One method instance of an external content type.
    /// </summary>
    public interface IMethodInstance
    {
        string Name { get; }

        bool IsDefault { get; }
    }
}
