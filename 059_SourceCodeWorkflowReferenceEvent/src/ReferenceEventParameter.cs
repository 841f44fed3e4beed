using System;
using System.Reflection;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A parameter of the method a step calls, read from the method by reflection.
    /// </summary>
    [Serializable]
    public class ReferenceEventParameter
    {
        private readonly bool _isIn;
        private readonly bool _isOut;

        public ReferenceEventParameter(ParameterInfo parameter)
        {
            // A ref parameter is passed both ways; an out parameter only comes back.
            _isOut = parameter.IsOut || parameter.ParameterType.IsByRef;
            _isIn = !parameter.IsOut;
        }

        public bool IsIn
        {
            get { return _isIn; }
        }

        public bool IsOut
        {
            get { return _isOut; }
        }
    }
}
