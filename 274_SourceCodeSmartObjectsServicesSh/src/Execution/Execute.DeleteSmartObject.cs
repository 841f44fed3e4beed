/*
 * Deletes a SmartObject by system name: the name is resolved to a GUID through ConfigHelper, and
 * only a non-empty name that resolves to a non-empty GUID leads to a management server connection
 * and the delete call; otherwise nothing happens.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This will delete Smart Object provided SmartObjectSystemName is provided
        /// </summary>
        /// <param name="smartObjectSystemName">SmartObject System Name</param>
        private void DeleteSmartObject(string smartObjectSystemName)
        {
            SmartObjectManagementServer smartObjectManagementServer = new SmartObjectManagementServer();
            Guid smartObjectGuid = Guid.Empty;
            try
            {
                if (!string.IsNullOrEmpty(smartObjectSystemName))
                {
                    // Resolution uses the host server connection string directly, before any
                    // management connection exists.
                    smartObjectGuid = ConfigHelper.GetSmartObjectGuid(smartObjectSystemName, _hostServerConnectionString);
                    if (smartObjectGuid != Guid.Empty)
                    {
                        smartObjectManagementServer.CreateConnection();
                        smartObjectManagementServer.Connection.Open(_hostServerConnectionString);
                        smartObjectManagementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                        // The connection, opened and impersonated above, is disposed when this
                        // block ends, after the delete.
                        using (smartObjectManagementServer.Connection)
                        {
                            smartObjectManagementServer.DeleteSmartObject(smartObjectGuid, true);
                        }
                    }
                }
            }
            finally
            {
                smartObjectManagementServer = null;
            }
        }
    }
}
