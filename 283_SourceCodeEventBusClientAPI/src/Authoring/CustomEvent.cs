using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// A custom event as the authoring tools and the event bus server exchange it; the client API
    /// sends and receives it whole.
    /// </summary>
    [Serializable]
    public class CustomEvent
    {
        public int ID = 0;
        public string Name = "";
        public string Description = "";
        /// <summary>
        /// The system that raises the event (the provider id passed to RaiseEvent), its event name
        /// and its event data: the three values an event is matched on.
        /// </summary>
        public string SystemID = "";
        public string EventIdentifier = "";
        public string EventData = "";
        public int EventTypeID = 0;
        /// <summary>
        /// Set on worklist notifications whose mail policy is the default one.
        /// </summary>
        public bool ExternalOwned = false;
        public List<PolicyMapping> ConditionalPolicyMappings = new List<PolicyMapping>();
        public List<PolicyMapping> ActionPolicyMappings = new List<PolicyMapping>();

        public CustomEvent()
        {
        }

        public CustomEvent(int id, string name, string eventIdentifier, int eventTypeID)
            : this(id, name, "", eventIdentifier, "", eventTypeID)
        {
        }

        public CustomEvent(int id, string name, string description, string eventIdentifier, string eventData, int eventTypeID)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
            this.EventIdentifier = eventIdentifier;
            this.EventData = eventData;
            this.EventTypeID = eventTypeID;
        }
    }
}
