/*
 * Declares the operations of a store for service object definitions: list them, fetch one by name
 * or by Guid, create and update them from XML with autonumber start and increment plus the acting
 * username, delete them, and query version, policy membership and instance data.
 */
using System;

using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK;

using System.Xml;
using System.Data.SqlClient;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    internal interface IServiceObjectDefinitionStore
    {
        string GetObjects();

        string GetObject(String name);

        XmlReader GetObject(Guid objectGuid);

        void CreateObject(ServiceSDK.Objects.ServiceObject svcObj, XmlDocument objectXml, int startnumber, int increment, bool hasAutoNumber, string username);

        void UpdateObject(string svcObjectName, Guid svcObjectGuid, ServiceSDK.Objects.ServiceObject svcObj, XmlDocument svcDoc, int startnumber, int increment, bool hasAutoNumber, string username);

        /// <summary>
        /// Unlike the name-keyed overload, this one is keyed by Guid, takes a timeout and returns a
        /// string.
        /// </summary>
        string UpdateObject(Guid objectGuid, XmlDocument objectXml, int timeout, string username, UpdateInfo updateInfo);

        void DeleteObject(String objectName, string username);

        bool IsObjectNewestVersion(Guid objectGuid);

        bool IsPartOfPolicy(string objectName);

        bool HasInstanceData(string objectName);
    }
}
