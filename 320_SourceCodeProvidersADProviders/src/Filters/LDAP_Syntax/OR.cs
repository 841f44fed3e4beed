/*
 * The LDAP OR component renders | followed by each member filter, e.g. |(cn=a)(sn=b); the
 * enclosing Filter adds the outer parentheses.
 */
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Providers.ADProviders.Filters.LDAP_Syntax
{
    class OR : FilterComp
    {
        protected List<Filter> _lstFilters;

        public OR()
            : this(new List<Filter>())
        {
        }

        /// <summary>
        /// Starts a new list with the given filter, which is left out when it is null.
        /// </summary>
        public OR(Filter filter)
        {
            this._lstFilters = new List<Filter>();
            this.Add(filter);
        }


        public OR(List<Filter> filters)
        {
            this._lstFilters = filters;
        }

        public void Add(Filter filter)
        {
            // Null is skipped, so a missing previous filter adds nothing; an empty list renders as
            // just |.
            if (filter != null)
                this._lstFilters.Add(filter);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("|");
            IEnumerator<Filter> filterEnum = this._lstFilters.GetEnumerator();
            while (filterEnum.MoveNext())
            {
                sb.Append(filterEnum.Current.ToString());
            }
            return sb.ToString();
        }
    }
}
