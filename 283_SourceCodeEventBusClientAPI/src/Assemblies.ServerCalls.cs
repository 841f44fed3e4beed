/*
 * Asks the event bus server for its assemblies, an assembly's classes, a class's methods and a
 * method's parameters, each call narrowing the last. Every call sends a server method name and its
 * arguments to one server type through the session call, casts the reply to the matching info type
 * and returns its text.
 */
using SourceCode.EventBus.Utils.Reflection;

namespace SourceCode.EventBus.ClientAPI
{
    public partial class Assemblies : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        /// <summary>
        /// Target type of every remote call in this class.
        /// </summary>
        const string EVENTBUSSERVER = "SourceCode.EventBus.Server.ClientServerImplimentation";

        /// <summary>
        /// The server answers with its reflection info lists; each reads out as a &lt;data&gt;
        /// document of one element per entry.
        /// </summary>
        public string GetAssembliesXml(string filter)
        {
            // A reply of another type throws InvalidCastException; a null reply throws
            // NullReferenceException at ToString.
            return ((AssembliesInfo)RemoteSessionCall(EVENTBUSSERVER, "GetAssemblies", new object[] { filter })).ToString();
        }

        public string GetAssemblyClassesXml(string assemblyFullName, bool publicOnly, string filter)
        {
            return ((TypesInfo)RemoteSessionCall(EVENTBUSSERVER, "GetAssemblyClasses", new object[] { assemblyFullName, publicOnly, filter })).ToString();
        }

        public string GetMethodsXml(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly, string filter)
        {
            return ((MethodsInfo)RemoteSessionCall(EVENTBUSSERVER, "GetMethods", new object[] { assemblyFullName, typeFullName, publicOnly, staticOnly, filter })).ToString();
        }

        public string GetParametersXml(string assemblyFullName, string typeFullName, string methodSignature)
        {
            return ((ParametersInfo)RemoteSessionCall(EVENTBUSSERVER, "GetParameters", new object[] { assemblyFullName, typeFullName, methodSignature })).ToString();
        }
    }
}
