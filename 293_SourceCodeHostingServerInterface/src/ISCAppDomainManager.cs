/*
 * Declares loading an assembly under a friendly name, creating instances from it as string tokens,
 * and calling methods through those tokens.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ISCAppDomainManager
    {
        void LoadAssembly(string assemblyFriendlyName, string assemblyPath);
        string CreateInstance(string assemblyFriendlyName, string typeName, object[] paramArray);
        void RemoveInstance(string instanceToken);
        object MarshalMethod(string instanceToken, string methodName, object[] paramArray);
    }
}
