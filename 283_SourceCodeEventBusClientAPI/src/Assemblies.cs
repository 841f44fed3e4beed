/*
 * Convenience overloads that each forward to an overload of the same name taking one more trailing
 * string argument, passing an empty string there.
 */
namespace SourceCode.EventBus.ClientAPI
{
    public partial class Assemblies : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        public string GetAssembliesXml()
        {
            return GetAssembliesXml("");
        }

        public string GetAssemblyClassesXml(string assemblyFullName, bool publicOnly)
        {
            return GetAssemblyClassesXml(assemblyFullName, publicOnly, "");
        }

        public string GetMethodsXml(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly)
        {
            return GetMethodsXml(assemblyFullName, typeFullName, publicOnly, staticOnly, "");
        }
    }
}
