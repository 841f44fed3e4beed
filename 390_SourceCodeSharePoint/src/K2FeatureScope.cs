/*
 * Three feature scopes; ServiceInstance is an alias sharing Core's value, zero.
 */
namespace SourceCode.SharePoint
{
    public enum K2FeatureScope
    {
        Core = 0,
        Designer = 1,
        All = 2,
        ServiceInstance = Core,
    }
}
