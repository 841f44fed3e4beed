using System;
using System.Collections.Generic;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// One record the web services hand back, as its named values in order.
    /// </summary>
    [Serializable]
    public class KeyValueCollection
    {
        private List<KeyValuePair> _keyValuePairs = new List<KeyValuePair>();

        public List<KeyValuePair> KeyValuePairs
        {
            get { return _keyValuePairs; }
            set { _keyValuePairs = value; }
        }
    }
}
