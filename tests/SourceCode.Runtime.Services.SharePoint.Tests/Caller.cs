using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// The host's server marshalling as an authenticated caller's call reaches a hosted server: the
    /// host's own, whose session manager names the caller as the session's owner. Authenticating
    /// a session needs the host server database, which this machine lacks.
    /// </summary>
    internal class Caller<T> : RealProxy
    {
        private readonly T _host;
        private readonly FQName _owner;

        private Caller(T host, FQName owner)
            : base(typeof(T))
        {
            _host = host;
            _owner = owner;
        }

        public static IServerMarshaling Of(IServerMarshaling host, string owner)
        {
            return (IServerMarshaling)new Caller<IServerMarshaling>(host, new FQName(owner)).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                object result;
                if (call.MethodName == "get_CurrentSessionOwner")
                    result = _owner;
                else
                {
                    result = ((MethodInfo)call.MethodBase).Invoke(_host, call.InArgs);
                    if (result is ISessionManager)
                        result = new Caller<ISessionManager>((ISessionManager)result, _owner).GetTransparentProxy();
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
