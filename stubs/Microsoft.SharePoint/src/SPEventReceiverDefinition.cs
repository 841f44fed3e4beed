// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A receiver registered on a list: the class that handles one event type, with its data.
    /// Update registers it; Delete removes it.
    /// </summary>
    public class SPEventReceiverDefinition
    {
        readonly SPEventReceiverDefinitionCollection _owner;

        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection owner, Guid hostId)
        {
            _owner = owner;
            HostId = hostId;
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public Guid HostId { get; private set; }

        public string Name { get; set; }

        public SPEventReceiverType Type { get; set; }

        public string Assembly { get; set; }

        public string Class { get; set; }

        public string Data { get; set; }

        public int SequenceNumber { get; set; }

        public void Update()
        {
            _owner.Register(this);
        }

        public void Delete()
        {
            _owner.Unregister(this);
        }
    }
}
