/*
 * Declares how callers reach server components hosted by type name. Singleton calls can target a
 * remote host by connection string or by host name and port, session calls are keyed by a cookie,
 * and further members look up hosted servers and the core manager contexts. A method call travels
 * as a type name, a method name and an object array of parameters.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public interface IServerMarshaling
    {
        bool IsServerHosted(string hostedServerTypeName);
        string[] ListHostedServers();
        /// <summary>
        /// A bool array, nullValues, travels beside the parameters. Successive overloads drop the
        /// remote target, then the session cookie, then nullValues.
        /// </summary>
        object SingletonMarshal(string typeName, string methodName, object[] parameters, bool[] nullValues, string sessionCookie, string remoteConnectionString);
        object SingletonMarshal(string typeName, string methodName, object[] parameters, bool[] nullValues, string sessionCookie, string remoteHostServerName, int remotePort);
        object SingletonMarshal(string typeName, string methodName, object[] parameters, bool[] nullValues, string sessionCookie);
        object SingletonMarshal(string typeName, string methodName, object[] parameters, string sessionCookie);
        object SingletonMarshal(string typeName, string methodName, object[] parameters, bool[] nullValues);
        object SingletonMarshal(string typeName, string methodName, object[] parameters);
        object SessionMarshal(string typeName, string methodName, object[] parameters, bool[] nullValues, string sessionCookie);
        object SessionMarshal(string typeName, string methodName, object[] parameters, string sessionCookie);
        bool TypeImplementsInterface(string typeName, string interfaceName);

        object GetHostedSessionServer(string sessionCookie, string hostedServerTypeName);
        object GetHostedSingletonServer(string hostedServerTypeName);


        ISecurityManager GetSecurityManagerContext();
        ISessionManager GetSessionManagerContext();
        IConfigurationManager GetConfigurationManagerContext();
        ILicenseManager GetLicenseManagerContext();
    }
}
