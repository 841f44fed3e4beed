// Stand-in for ERPConnect's field definitions of a structure, by name.
using System.Collections.Generic;

namespace ERPConnect
{
    public class RFCTableColumnList
    {
        private readonly Dictionary<string, RFCTableColumn> _columns = new Dictionary<string, RFCTableColumn>();

        public RFCTableColumn this[string name]
        {
            get { RFCTableColumn c; return _columns.TryGetValue(name, out c) ? c : null; }
        }
    }
}
