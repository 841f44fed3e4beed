// Stand-in for an ERPConnect structure: field values by name.
using System.Collections.Generic;

namespace ERPConnect
{
    public class RFCStructure
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public RFCStructure(RFCTableColumnList columns)
        {
            Columns = columns;
        }

        public RFCTableColumnList Columns { get; private set; }

        public object this[string name]
        {
            get { object v; return _values.TryGetValue(name, out v) ? v : null; }
            set { _values[name] = value; }
        }
    }
}
