// Stand-in for whether a configuration section may be set below the level that declares it.
namespace Microsoft.Web.Administration
{
    public enum OverrideMode
    {
        Inherit = 0,
        Allow = 1,
        Deny = 2
    }
}
