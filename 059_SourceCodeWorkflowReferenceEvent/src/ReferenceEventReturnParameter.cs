using System;
using System.Reflection;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// The return value of the method a step calls, or the object a constructor makes; it only comes
    /// back from the call.
    /// </summary>
    [Serializable]
    public class ReferenceEventReturnParameter : ReferenceEventParameter
    {
        public ReferenceEventReturnParameter(MethodInfo method)
            : base(method.ReturnParameter.Name ?? "return", method.ReturnType, false, true)
        {
        }

        public ReferenceEventReturnParameter(ConstructorInfo constructor)
            : base("new", constructor.DeclaringType, false, true)
        {
        }
    }
}
