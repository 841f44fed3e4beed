/*
 * A negation component that renders ! before its wrapped filter, e.g. !(cn=a), which Filter
 * encloses as (!(cn=a)).
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class NOT : FilterComp
    {  
        protected Filter _filter;

        public NOT(Filter filter)
        {
            this._filter = filter;
        }

        public override string ToString()
        {
            return @"!" + this._filter.ToString();
        }
    }
}
