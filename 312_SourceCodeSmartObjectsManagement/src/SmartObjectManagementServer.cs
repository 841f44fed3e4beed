using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// Client of the SmartObject management server: each call goes over the connection to the
    /// server class named by SERVERQUALIFIEDNAME, which answers with XML.
    /// </summary>
    public class SmartObjectManagementServer : BaseAPI
    {
        private const string SERVERQUALIFIEDNAME = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";

        /// <summary>
        /// A registered service instance with its service objects, as
        /// SourceCode.SmartObjects.Authoring's ServiceInstance.Create reads it.
        /// </summary>
        public string GetServiceInstance(Guid serviceInstanceGuid)
        {
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServiceInstance", serviceInstanceGuid);
        }
    }
}
