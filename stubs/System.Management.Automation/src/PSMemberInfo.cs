// Stand-in for one member of a PowerShell object: a public property of the object it wraps.
using System.Reflection;

namespace System.Management.Automation
{
    public class PSMemberInfo
    {
        private readonly object _instance;
        private readonly PropertyInfo _property;

        internal PSMemberInfo(object instance, PropertyInfo property)
        {
            _instance = instance;
            _property = property;
        }

        public string Name => _property.Name;

        public object Value => _property.GetValue(_instance, null);
    }
}
