/*
 * Describes an event receiver on a SharePoint list: its Ids, name, sequence number,
 * synchronization mode, numeric event type and receiver URL.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPEventReceiver
    {
        Guid Id { set; get; }
        Guid HostId { set; get; }
        string Name { set; get; }
        int SequenceNumber { set; get; }
        Guid SiteId { set; get; }
        string Synchronization { set; get; }
        int EventType { set; get; }
        string EventReceiverURL { set; get; }
        ISPList List { set; get; }
    }
}
