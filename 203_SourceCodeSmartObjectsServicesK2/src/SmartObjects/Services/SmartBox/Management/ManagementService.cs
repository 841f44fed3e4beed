/*
 * Gives read access to SmartBox objects: listing them sorted by display name and checking whether
 * a SmartObject Guid is a simple SmartBox object. Each call gets a connected SmartBoxManager from
 * GetSmartBoxManager and disposes its connection when done.
 */
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.SmartBox.Management
{
    public class ManagementService : K2ManagementServerBase
    {
        #region "Constructors"

        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        #endregion

        #region "Methods"

        public SmartBoxServiceObject[] GetObjects()
        {
            SmartBoxManager server = GetSmartBoxManager();
            using (server.Connection)
            {
                // Orders by each pair's Value, which becomes DisplayName. ToArray finishes
                // enumeration before the connection is disposed.
                return SmartBoxServiceObject.GetEnumerable(server.GetObjects().OrderBy(i => i.Value)).ToArray();
            }
        }

        public bool IsSmartBoxObject(System.Guid SmartObjectGuid)
        {
            SmartBoxManager server = GetSmartBoxManager();
            using (server.Connection)
            {
                return server.IsSimpleSmartBoxObject(SmartObjectGuid);
            }
        }


        #endregion

        #region "Private"

        /// <summary>
        /// Opens the connection with the broker session's connection string, then impersonates the
        /// session user. The caller owns disposing the connection.
        /// </summary>
        private SmartBoxManager GetSmartBoxManager()
        {
            var server = new SmartBoxManager(SmartBoxDB);
            server.CreateConnection();
            server.Connection.Open(BrokerBase.SessionConnectionString);
            server.Connection.ImpersonateSessionUser(BrokerBase);
            return server;
        }

        #endregion //Private
    }
}
