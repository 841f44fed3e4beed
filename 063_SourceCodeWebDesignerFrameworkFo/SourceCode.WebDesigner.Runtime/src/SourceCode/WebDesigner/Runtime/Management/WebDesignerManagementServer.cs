using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Framework.Forms;

namespace SourceCode.WebDesigner.Runtime.Management
{
    /// <summary>
    /// The web designer's hosted server: runs a method of the forms framework's server side (Implementation) by name,
    /// for the session's user, against the host server and the designer's database of the host's configuration
    /// (the HostServer and HostServerDB connection strings).
    /// </summary>
    public class WebDesignerManagementServer : IHostableServer
    {
        private IServerMarshaling _serverMarshaling;
        private string _sessionCookie;

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serverMarshaling == null)
                throw new ArgumentNullException("serverMarshaling");
            _serverMarshaling = serverMarshaling;
        }

        public void RegisterRSAKeyPair(string xmlKeyPair, int keySize)
        {
        }

        public void RegisterSession(string sessionCookie)
        {
            _sessionCookie = sessionCookie;
        }

        public bool RequiresAuthenticaton()
        {
            return true;
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Runs the framework's public method of that name and argument count for the session's owner; with
        /// impersonation the host server runs the session's further calls as that user.
        /// </summary>
        public object ExecuteFrameworkMethod(string methodName, bool impersonateUser, object[] objects)
        {
            objects = objects ?? new object[0];
            MethodInfo method = typeof(Implementation).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == objects.Length);
            if (method == null)
                throw new MissingMethodException(typeof(Implementation).FullName, methodName);

            ISessionManager sessions = _serverMarshaling.GetSessionManagerContext();
            string cookie = _sessionCookie ?? sessions.CurrentSessionCookie;
            string user = sessions.CurrentSessionOwner.FQN;
            if (impersonateUser)
                _serverMarshaling.GetSecurityManagerContext().ImpersonateSessionUserByName(cookie, user, ImpersonationType.UserRequested, true);

            var framework = new Implementation
            {
                ServerMarshaling = _serverMarshaling,
                SessionCookie = cookie,
                UserName = user,
                HostServerConnectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString,
                LocalHostServerConnectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString,
                SqlConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString
            };
            try
            {
                return method.Invoke(framework, objects);
            }
            catch (TargetInvocationException exception)
            {
                throw exception.InnerException;
            }
        }
    }
}
