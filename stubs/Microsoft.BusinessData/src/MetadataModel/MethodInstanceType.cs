// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// What a method instance does.
    /// </summary>
    public enum MethodInstanceType
    {
        Finder,
        SpecificFinder,
        Creator,
        Updater,
        Deleter
    }
}
