using System;
using System.Xml.Linq;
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

        /// <summary>
        /// The SmartObjects of the given system name, read from the server's compact list.
        /// </summary>
        public SmartObjectExplorer GetSmartObjects(string smartObjectName)
        {
            string xml = (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjects", new object[] { new string[] { smartObjectName } });
            SmartObjectExplorer explorer = new SmartObjectExplorer();
            if (!String.IsNullOrEmpty(xml))
            {
                foreach (XElement smartObject in XElement.Parse(xml).Elements("smartobject"))
                    explorer.SmartObjects.Add(new SmartObjectInfo { Name = (string)smartObject.Attribute("name") });
            }
            return explorer;
        }
    }
}
