/*
 * Plain value types carry a queued event through the server. EventQueueItem pairs a queue ID and a
 * service number with an Event. The Event holds the time it was raised, its resolved policy
 * mapping and the CustomEvent that was raised. Being structs, all three are copied on assignment,
 * so changing a field on a copy leaves the original unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Eventing;
using SourceCode.EventBus.EventAdmin;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Mapping;

namespace SourceCode.EventBus.Server {
    public struct EventQueueItem
    {
        public int ID;
        public int Service;
        public Event Event;

        public EventQueueItem(int ID, int Service, Event Event)
        {
            this.ID = ID;
            this.Service = Service;
            this.Event = Event;
        }
    }
}

namespace SourceCode.EventBus.Server
{
    public struct Event
    {
        public int ID; // Unique ID of the custom event instance 
        public DateTime Raised;
        public ResolvedPolicyMapping ResolvedPolicyMapping;
        public CustomEvent CustomEvent;

        public Event(int ID, DateTime Raised, CustomEvent CustomEvent,ResolvedPolicyMapping ResolvedPolicyMapping)
        {
            this.ID = ID;
            this.Raised = Raised;
            this.ResolvedPolicyMapping = ResolvedPolicyMapping;
            this.CustomEvent = CustomEvent;
        }
    }
}

namespace SourceCode.EventBus.Server
{
    public struct CustomEvent
    {
        public int ID;
        public int EventTypeID;
        public string Name;
        public string Description;
        public string EventIdentifier;

        /// <summary>
        /// Sets Description to an empty string rather than leaving it null. EventTypeID is 1 unless
        /// the caller passes another value.
        /// </summary>
        public CustomEvent(int ID, string Name, string EventIdentifier, int EventTypeID = 1)
        {
            this.ID = ID;
            this.Name = Name;
            this.Description = "";
            this.EventIdentifier = EventIdentifier;
            this.EventTypeID = EventTypeID;
        }

        public CustomEvent(int ID, string Name, string Description, string EventIdentifier, int EventTypeID = 1)
        {
            this.ID = ID;
            this.Name = Name;
            this.Description = Description;
            this.EventIdentifier = EventIdentifier;
            this.EventTypeID = EventTypeID;
        }

    }

}
