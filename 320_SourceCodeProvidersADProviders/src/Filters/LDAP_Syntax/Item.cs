/*
 * Abstract base for single-attribute components, as distinct from the AND, OR and NOT groupings.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    abstract class Item : FilterComp
    {
        protected Item()
        {
        }
    }
}
