/*
 * A presence test rendered as attr=*, e.g. mail=*, which matches entries that have the attribute.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class Present : Item
    {
        protected Attr _attr;

        public Present(Attr attr)
        {
            this._attr = attr;
        }

        public override string ToString()
        {
            return this._attr.ToString() + @"=*";
        }
    }
}
