using System;
using System.Reflection;
using System.Text;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// A constructor or method of a referenced type that a step can call.
    /// </summary>
    [Serializable]
    public class RuntimeMethodInformation
    {
        private readonly MethodBase _method;

        private RuntimeMethodInformation(MethodBase method)
        {
            _method = method;
        }

        public static RuntimeMethodInformation FromMethodBase(MethodBase method)
        {
            return new RuntimeMethodInformation(method);
        }

        public MethodBase Method
        {
            get { return _method; }
        }

        /// <summary>
        /// The return type, name and parameters, e.g. "Int32 Parse(String s)"; a constructor is named
        /// after its type.
        /// </summary>
        public string MethodSignature
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                MethodInfo method = _method as MethodInfo;
                if (method != null)
                    builder.Append(method.ReturnType.Name).Append(' ').Append(method.Name);
                else
                    builder.Append(_method.DeclaringType.Name);
                builder.Append('(');
                ParameterInfo[] parameters = _method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0) builder.Append(", ");
                    Type type = parameters[i].ParameterType;
                    if (type.IsByRef) builder.Append(parameters[i].IsOut ? "out " : "ref ");
                    builder.Append((type.IsByRef ? type.GetElementType() : type).Name).Append(' ').Append(parameters[i].Name);
                }
                return builder.Append(')').ToString();
            }
        }

        /// <summary>
        /// A new step that calls this method; instanceType is the type of the stored instance an
        /// instance call runs on, null for a constructor or a static method.
        /// </summary>
        public ReferenceEventStep CreateStep(RuntimeTypeInformation instanceType)
        {
            return new ReferenceEventStep(this, instanceType);
        }

        public override string ToString()
        {
            return MethodSignature;
        }
    }
}
