// Stand-in for ERPConnect's parameters of a function, by name.
using System.Collections.Generic;

namespace ERPConnect
{
    public class RFCParameterList
    {
        private readonly Dictionary<string, RFCParameter> _parameters = new Dictionary<string, RFCParameter>();

        public RFCParameter this[string name]
        {
            get { RFCParameter p; return _parameters.TryGetValue(name, out p) ? p : null; }
        }
    }
}
