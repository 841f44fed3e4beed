/*
 * Holds a provider ID with an event object identifier and its data, under a numeric ID.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for EventList.
    /// </summary>
    [Serializable]
    public class EventList
    {
        public int ID = 0;
        public string ProviderID = "";
        public string EventObjectIdentifier = "";
        public string EventObjectData = "";
        /// <summary>
        /// ID is fixed at 0 here, and a null argument is stored as null, replacing the empty-string
        /// default.
        /// </summary>
        public EventList(string providerID, string eventObjectIdentifier, string eventObjectData)
        {
            this.ID = 0;
            this.ProviderID = providerID;
            this.EventObjectIdentifier = eventObjectIdentifier;
            this.EventObjectData = eventObjectData;
        }
        public EventList(int id, string providerID, string eventObjectIdentifier, string eventObjectData)
        {
            this.ID = id;
            this.ProviderID = providerID;
            this.EventObjectIdentifier = eventObjectIdentifier;
            this.EventObjectData = eventObjectData;
        }
    }
}
