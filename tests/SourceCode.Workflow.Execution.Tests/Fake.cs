using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SourceCode.Workflow.Execution.Tests
{
    /// <summary>
    /// Test double for the host's interfaces: every call goes to one handler by method name, and
    /// an unhandled call returns the default of its return type.
    /// </summary>
    internal class Fake<T> : RealProxy
    {
        private readonly Func<string, object[], object> _handler;

        private Fake(Func<string, object[], object> handler)
            : base(typeof(T))
        {
            _handler = handler;
        }

        public static T Create(Func<string, object[], object> handler = null)
        {
            return (T)new Fake<T>(handler ?? ((name, args) => null)).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            try
            {
                object result = _handler(call.MethodName, call.InArgs);
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }
}
