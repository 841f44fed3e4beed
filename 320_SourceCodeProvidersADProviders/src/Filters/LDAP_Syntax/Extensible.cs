/*
 * An extensible-match item rendered as attr:dn:rule:=value, e.g. cn:dn:rule:=x. The two-argument
 * constructor uses an empty attribute, so its output starts with :dn:.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{      
    class Extensible : Item
    {        
        protected Attr _attr;
        protected string _value;
        protected string _matchingrule;

        public Extensible(string matchingrule, string value): this(new Attr(string.Empty), matchingrule, value)
        {            
        }

        public Extensible(Attr attr, string matchingrule, string value)
        {
            this._attr = attr;
            this._matchingrule = matchingrule;
            this._value = value;
        }

        public override string ToString()
        {
            return this._attr.ToString() + @":dn:" + this._matchingrule + @":=" + this._value;   
        }               
    }
}
