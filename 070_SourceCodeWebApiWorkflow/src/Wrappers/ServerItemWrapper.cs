/*
 * Adapts a workflow client ServerItem to IServerItem. Reads of the serial number pass straight
 * through, and related objects come back wrapped in this layer's own wrapper types. Finish and
 * Update forward to the underlying item, with or without the Sync flag.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class ServerItemWrapper : IServerItem
    {
        internal ServerItem ServerItem { get; set; }

        public ServerItemWrapper(ServerItem serverItem)
        {
            ServerItem = serverItem;
        }

        public string SerialNumber => ServerItem.SerialNumber;
        /// <summary>
        /// Each read builds a new wrapper around the current underlying object, so two reads never
        /// return the same reference even when they wrap the same item.
        /// </summary>
        public IEventInstance EventInstance => new EventInstanceWrapper(ServerItem.EventInstance);
        public IActivityInstanceDestination ActivityInstanceDestination => new ActivityInstanceDestinationWrapper(ServerItem.ActivityInstanceDestination);
        public IProcessInstance ProcessInstance => new ProcessInstanceWrapper(ServerItem.ProcessInstance);

        /// <summary>
        /// The Sync argument is passed unchanged to ServerItem.Finish; the parameterless overload
        /// below leaves the choice to the library's own overload.
        /// </summary>
        public void Finish(bool Sync)
        {
            ServerItem.Finish(Sync);
        }

        public void Finish()
        {
            ServerItem.Finish();
        }

        public void Update(bool Sync)
        {
            ServerItem.Update(Sync);
        }

        public void Update()
        {
            ServerItem.Update();
        }
    }
}
