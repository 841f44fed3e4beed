/*
 * Exposes a SignalR hub named CollaborationHub through which a client submits a WorkflowModel to
 * be saved. QueueProcess passes the model to SaveProcess, which builds a new WorkflowController
 * from the two injected providers, calls its Post method and answers only the calling connection.
 * The reply is a JSON string with success and message fields; message holds the returned process
 * id, or the exception message on failure.
 */
using Newtonsoft.Json;
using System;
using Microsoft.AspNet.SignalR;
using SourceCode.BeltaTia.Controllers;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Logging;
using Microsoft.AspNet.SignalR.Hubs;

namespace SourceCode.BeltaTia
{
    [HubName("CollaborationHub")]
    public class CollaborationHub : Hub
    {
        public IProcessManagementProvider processManagementProvider { get; set; }

        public ICategoryManagementProvider categoryManagementProvider { get; set; }

        public CollaborationHub(IProcessManagementProvider processManagementProvider, ICategoryManagementProvider categoryManagementProvider)
        {
            this.processManagementProvider = processManagementProvider;
            this.categoryManagementProvider = categoryManagementProvider;
        }

        /// <summary>
        /// Exceptions from Post do not reach the client as hub errors. Instead they become a
        /// success=false reply, so a failed save still produces a Response callback on the caller.
        /// </summary>
        private void SaveProcess(WorkflowModel model)
        {
            WorkflowController controller = new WorkflowController(processManagementProvider, categoryManagementProvider);
            string processId = String.Empty;
            try
            {
                processId = controller.Post(model);
                Clients.Caller.Response(JsonConvert.SerializeObject(new { success = true, message = processId }));
            }
            catch (Exception e)
            {
                Clients.Caller.Response(JsonConvert.SerializeObject(new { success = false, message = e.Message }));
            }
            finally
            {
                controller = null;
                processId = String.Empty;
            }
        }

        public void QueueProcess(WorkflowModel model)
        {
            SaveProcess(model);
        }

        public void EnqueueActions(String actions, String host, Int32 id)
        {
        }
    }
}
