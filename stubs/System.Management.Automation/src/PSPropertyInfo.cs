// Stand-in for a property of a PowerShell object: a public property of the object it wraps.
using System.Reflection;

namespace System.Management.Automation
{
    public class PSPropertyInfo : PSMemberInfo
    {
        private readonly PropertyInfo _property;

        internal PSPropertyInfo(object instance, PropertyInfo property) : base(instance, property)
        {
            _property = property;
        }

        public bool IsGettable => _property.CanRead;

        public PSMemberTypes MemberType => PSMemberTypes.Property;
    }
}
