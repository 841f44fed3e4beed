using System;
using System.Reflection;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A parameter of the method a step calls, read from the method by reflection.
    /// </summary>
    [Serializable]
    public class ReferenceEventParameter : IInstanceFieldStorage
    {
        private readonly bool _isIn;
        private readonly bool _isOut;
        private readonly string _name;
        private readonly Type _declarationType;

        public ReferenceEventParameter(ParameterInfo parameter)
            // A ref parameter is passed both ways; an out parameter only comes back.
            : this(parameter.Name, parameter.ParameterType, !parameter.IsOut, parameter.IsOut || parameter.ParameterType.IsByRef)
        {
        }

        protected ReferenceEventParameter(string name, Type type, bool isIn, bool isOut)
        {
            _name = name;
            _declarationType = type.IsByRef ? type.GetElementType() : type;
            _isIn = isIn;
            _isOut = isOut;
        }

        public bool IsIn
        {
            get { return _isIn; }
        }

        public bool IsOut
        {
            get { return _isOut; }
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
            get { return _isOut; }
        }

        public bool AllowRetrieve
        {
            get { return _isIn; }
        }

        public K2Field StoreField { get; set; }
        public string StoreInstance { get; set; }
        public K2Field RetrieveField { get; set; }
        public string RetrieveInstance { get; set; }

        /// <summary>
        /// A copy whose fields are copies too, so that editing it leaves this parameter as it was.
        /// </summary>
        public T Clone<T>() where T : ReferenceEventParameter
        {
            T clone = (T)MemberwiseClone();
            clone.StoreField = StoreField == null ? null : StoreField.Clone<K2Field>();
            clone.RetrieveField = RetrieveField == null ? null : RetrieveField.Clone<K2Field>();
            return clone;
        }
    }
}
