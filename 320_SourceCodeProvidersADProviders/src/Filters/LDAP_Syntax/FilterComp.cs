/*
 * Abstract base for the LDAP filter components that Filter wraps.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    abstract class FilterComp
    {
        protected FilterComp()
        {
        }
    }
}
