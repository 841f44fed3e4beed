using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// Test double for the host's interfaces: every call goes to one handler by method name, and
    /// an unhandled call returns the default of its return type. It also casts to the other
    /// interfaces it is created with.
    /// </summary>
    internal class Fake<T> : RealProxy, IRemotingTypeInfo
    {
        private readonly Func<string, object[], object> _handler;
        private readonly Type[] _also;

        private Fake(Func<string, object[], object> handler, Type[] also)
            : base(typeof(T))
        {
            _handler = handler;
            _also = also;
        }

        public static T Create(Func<string, object[], object> handler, params Type[] also)
        {
            return (T)new Fake<T>(handler, also).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsAssignableFrom(typeof(T)) || Array.Exists(_also, t => fromType.IsAssignableFrom(t));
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
