// Stand-in for the members of a PowerShell object: looked up by name, without case, among the public
// properties of the object it wraps; a name it lacks gives null.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management.Automation
{
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly object _instance;

        internal PSMemberInfoCollection(object instance)
        {
            _instance = instance;
        }

        public T this[string name]
        {
            get
            {
                var property = _instance?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return property == null ? null : (T)(PSMemberInfo)new PSPropertyInfo(_instance, property);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            var properties = _instance == null ? new PropertyInfo[0] : _instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return properties.Select(p => (T)(PSMemberInfo)new PSPropertyInfo(_instance, p)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
