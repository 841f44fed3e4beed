using System;
using System.Reflection;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// The return value of the method a step calls; it only comes back from the call.
    /// </summary>
    [Serializable]
    public class ReferenceEventReturnParameter : ReferenceEventParameter
    {
        public ReferenceEventReturnParameter(MethodInfo method)
            : base(method.ReturnParameter)
        {
        }
    }
}
