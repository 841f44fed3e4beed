/*
 * A single comparison rendered as attribute, operator and value joined directly, so cn, = and bob
 * give cn=bob. The value is not escaped here; callers escape it first.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class Simple : Item
    {        
        protected Attr _attr;
        protected string _value;
        protected FilterType _filtertype;
        
        public Simple(Attr attr, FilterType filtertype, string value)
        {
            this._attr = attr;
            this._value = value;
            this._filtertype = filtertype;
        }

        public override string ToString()
        {
 	        return this._attr.ToString() + this._filtertype.ToString() + this._value;
        }
    }
}
