/*
 * The LDAP AND component renders & followed by each member filter's parenthesized string, e.g.
 * &(cn=a)(sn=b); the enclosing Filter adds the outer parentheses.
 */
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class AND : FilterComp
    {
        protected List<Filter> _lstFilters;

        public AND()
            : this(new List<Filter>())
        {
        }

        public AND(List<Filter> filters)
        {
            this._lstFilters = filters;
        }

        public void Add(Filter filter)
        {
            // Null is ignored, which lets callers pass a missing previous filter; with no members,
            // ToString yields just &.
            if (filter != null)
                this._lstFilters.Add(filter);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("&");
            IEnumerator<Filter> filterEnum = this._lstFilters.GetEnumerator();
            while (filterEnum.MoveNext())
            {
                sb.Append(filterEnum.Current.ToString());
            }
            return sb.ToString();
        }
    }
}
