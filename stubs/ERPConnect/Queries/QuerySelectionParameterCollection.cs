// Stand-in for the selection parameters of an ERPConnect query, by position and by name.
using System.Collections.Generic;

namespace ERPConnect.Queries
{
    public class QuerySelectionParameterCollection : List<QuerySelectionParameter>
    {
        public QuerySelectionParameter this[string name]
        {
            get { return Find(p => p.Name == name); }
        }
    }
}
