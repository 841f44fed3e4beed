// Stand-in for ERPConnect's table parameters of a function, by name.
using System.Collections.Generic;

namespace ERPConnect
{
    public class RFCTableList
    {
        private readonly Dictionary<string, RFCTable> _tables = new Dictionary<string, RFCTable>();

        public RFCTable this[string name]
        {
            get { RFCTable t; return _tables.TryGetValue(name, out t) ? t : null; }
        }
    }
}
