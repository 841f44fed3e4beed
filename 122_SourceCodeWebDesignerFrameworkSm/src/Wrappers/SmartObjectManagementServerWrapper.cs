/*
 * Adapts a SmartObjectManagementServer to ISmartObjectManagementServerWrapper. Both definition
 * lookups, by system name and by Guid, go to the wrapped server, and its definition string is
 * returned unchanged.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    public class SmartObjectManagementServerWrapper: BaseAPI, ISmartObjectManagementServerWrapper
    {
        private readonly SmartObjectManagementServer _smartObjectManagementServer;

        /// <summary>
        /// FormsServiceProvider passes in a server whose Connection has already been set from the
        /// forms manager.
        /// </summary>
        public SmartObjectManagementServerWrapper(SmartObjectManagementServer smartObjectManagementServer)
        {
            this._smartObjectManagementServer = smartObjectManagementServer;
        }
        public String GetSmartObjectDefinition(String systemName) { return _smartObjectManagementServer.GetSmartObjectDefinition(systemName); }
        public String GetSmartObjectDefinition(Guid smartObjectGuid) { return _smartObjectManagementServer.GetSmartObjectDefinition(smartObjectGuid); }
    }
}
