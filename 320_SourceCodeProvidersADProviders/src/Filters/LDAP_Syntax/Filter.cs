/*
 * Wraps a FilterComp in parentheses, so cn=a becomes (cn=a); the component must not be null when
 * ToString runs.
 */
namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class Filter
    {        
        private  FilterComp _filterComp;
        
        public Filter(FilterComp filterComp)
        {
            this._filterComp = filterComp;
        }

        public override string  ToString()
        {
 	         return @"(" + this._filterComp.ToString() + @")";
        }        
    }
}
