// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// What a feature receiver is handed: the feature being activated or deactivated.
    /// </summary>
    public class SPFeatureReceiverProperties
    {
        public SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
    }
}
