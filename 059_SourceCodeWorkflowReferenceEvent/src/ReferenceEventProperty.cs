using System;
using System.Reflection;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A property or field of a type that a step sets before or reads after its call, read by reflection.
    /// </summary>
    [Serializable]
    public class ReferenceEventProperty
    {
        private readonly bool _isField;
        private readonly bool _canRead;
        private readonly bool _canWrite;

        public ReferenceEventProperty(MemberInfo member)
        {
            FieldInfo field = member as FieldInfo;
            _isField = field != null;
            if (_isField)
            {
                _canRead = true;
                _canWrite = !field.IsInitOnly && !field.IsLiteral;
            }
            else
            {
                PropertyInfo property = (PropertyInfo)member;
                _canRead = property.CanRead;
                _canWrite = property.CanWrite;
            }
        }

        public bool IsField
        {
            get { return _isField; }
        }

        public bool CanRead
        {
            get { return _canRead; }
        }

        public bool CanWrite
        {
            get { return _canWrite; }
        }
    }
}
