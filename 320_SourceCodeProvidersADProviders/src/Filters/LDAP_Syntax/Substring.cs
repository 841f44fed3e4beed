/*
 * A substring item rendered as attr=, then initial, the Any part and final. For example, attribute
 * cn, initial a, Any(b, false) and final c give cn=ab*c, because Any adds only one *.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{   
    class Substring : Item
    {
        protected Attr _attr;
        protected Any _any;
        protected string _final;
        protected string _initial;


        public Substring(Attr attr, string initial, Any any, string final)
        {
            this._attr = attr;
            this._initial = initial;
            this._any = any;
            this._final = final;
        }

        public override string ToString()
        {
            return this._attr.ToString() + @"=" + this._initial + this._any.ToString() + this._final;
        }
                
    }
}
