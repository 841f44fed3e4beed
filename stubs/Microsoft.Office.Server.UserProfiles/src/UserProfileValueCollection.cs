// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The values of one profile property; Value is the first.
    /// </summary>
    public class UserProfileValueCollection : IEnumerable
    {
        private readonly List<object> _values = new List<object>();

        public object Value
        {
            get { return _values.Count == 0 ? null : _values[0]; }
            set
            {
                _values.Clear();
                if (value != null)
                    _values.Add(value);
            }
        }

        public void Add(object value)
        {
            _values.Add(value);
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
