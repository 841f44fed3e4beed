/*
 * Deletes, saves and cleans up processes through the injected designer client. Saves go either
 * through the client's typed SaveKprx call or as a "SaveProcess" framework method. Deletes and
 * history cleanup are framework methods on the process data service. Replies are returned
 * unchanged, or null when a framework reply is not a string. Dispose disposes the client.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;
using System;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class ProcessManagementProvider : IProcessManagementProvider
    {
        private IDesignerClient DesignerClient { get; set; }

        public ProcessManagementProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public string DeleteProcessByName(string host, string processName, string userName, bool deleteDeployedDefinition, bool deleteLogEntries)
        {
            // The user sent comes from ConnectionClass.GetCurrentUser() rather than userName.
            // deleteLogEntries is passed before deleteDeployedDefinition, the reverse of the
            // parameter order.
            IFrameworkMethodInfo info = new FrameworkMethodInfo(
                processName,
                ConnectionClass.GetCurrentUser(),
                deleteLogEntries,
                deleteDeployedDefinition)
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.DeleteProcessByName
            };
            var result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public void Dispose()
        {
            DesignerClient.Dispose();
        }


        /// <summary>
        /// By default there are no exception details, no deployment, the process closes after
        /// saving, the client identifier is empty and history is not updated.
        /// </summary>
        public string SaveKprx(string host,
                                    string userName,
                                    int processId,
                                    string jsonId,
                                    string processName,
                                    string processJson,
                                    string categoryId,
                                    bool includeExceptionDetails = false,
                                    bool deploy = false,
                                    bool close = true,
                                    System.Guid clientIdentifier = default(System.Guid),
                                    bool shouldUpdateHistory = false)
        {
            // Forwards every argument in order, inserting null as the ninth argument between
            // includeExceptionDetails and deploy.
            return DesignerClient.SaveKprx(
                host,
                userName,
                processId,
                jsonId,
                processName,
                processJson,
                categoryId,
                includeExceptionDetails,
                null,
                deploy,
                close,
                clientIdentifier,
                shouldUpdateHistory);
        }

        public string SaveProcess(string host,
                                    string userName,
                                    int processId,
                                    string jsonId,
                                    string processName,
                                    string processJson,
                                    int status,
                                    int designerVersion)
        {
            // Arguments are sent in this order, with status and designer version as integers; the
            // reply is the saved JSON.
            IFrameworkMethodInfo info = new FrameworkMethodInfo(
                userName,
                processId,
                jsonId,
                processName,
                processJson,
                status,
                designerVersion
                )
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = "SaveProcess",
            };

            var savedJson = DesignerClient.ExecuteFrameworkMethod(info) as string;
            return savedJson;
        }

        /// <summary>
        /// Takes only the host, so what gets cleaned up is decided on the server.
        /// </summary>
        public string CleanupProcessHistory(string host)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo()
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = "CleanupProcessHistory"
            };

            return DesignerClient.ExecuteFrameworkMethod(info) as string;
        }
    }
}
