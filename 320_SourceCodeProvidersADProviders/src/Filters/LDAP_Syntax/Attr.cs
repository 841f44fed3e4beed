/*
 * Holds an LDAP attribute name and renders it unchanged.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class Attr
    {
        protected string _attr;

        public Attr(string attr)
        {
            this._attr = attr;
        }

        public override string ToString()
        {
            return this._attr;
        }
    }
}
