using System;
using System.Reflection;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A property or field of a type that a step sets before or reads after its call, read by reflection.
    /// </summary>
    [Serializable]
    public class ReferenceEventProperty : IInstanceFieldStorage
    {
        private readonly bool _isField;
        private readonly bool _canRead;
        private readonly bool _canWrite;
        private readonly bool _before;
        private readonly string _name;
        private readonly Type _declarationType;

        /// <summary>
        /// A member set before the call (before is true) takes its value from a field or an instance;
        /// one read after the call keeps its value in a field or an instance.
        /// </summary>
        public ReferenceEventProperty(MemberInfo member, bool before)
        {
            _name = member.Name;
            _before = before;
            FieldInfo field = member as FieldInfo;
            _isField = field != null;
            if (_isField)
            {
                _canRead = true;
                _canWrite = !field.IsInitOnly && !field.IsLiteral;
                _declarationType = field.FieldType;
            }
            else
            {
                PropertyInfo property = (PropertyInfo)member;
                _canRead = property.CanRead;
                _canWrite = property.CanWrite;
                _declarationType = property.PropertyType;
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

        public string Name
        {
            get { return _name; }
        }

        public Type DeclarationType
        {
            get { return _declarationType; }
        }

        public bool AllowStore
        {
            get { return !_before && _canRead; }
        }

        public bool AllowRetrieve
        {
            get { return _before && _canWrite; }
        }

        public K2Field StoreField { get; set; }
        public string StoreInstance { get; set; }
        public K2Field RetrieveField { get; set; }
        public string RetrieveInstance { get; set; }

        /// <summary>
        /// A copy whose fields are copies too, so that editing it leaves this property as it was.
        /// </summary>
        public T Clone<T>() where T : ReferenceEventProperty
        {
            T clone = (T)MemberwiseClone();
            clone.StoreField = StoreField == null ? null : StoreField.Clone<K2Field>();
            clone.RetrieveField = RetrieveField == null ? null : RetrieveField.Clone<K2Field>();
            return clone;
        }
    }
}
