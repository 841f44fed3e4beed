/*
 * Checks for and creates custom events on the host server's event bus. Each call opens a fresh
 * connection from the stored connection string and closes it when the call ends.
 */
using System;
using SourceCode.EventBus.ClientAPI;
using SourceCode.EventBus.Authoring;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder
{
    /// <summary>
    /// Looks up and registers the recorder's custom events on the event bus of a host server.
    /// </summary>
    public class EventManagement
    {
        /// <summary>
        /// The event data a queued SharePoint message carries.
        /// </summary>
        public enum SharePointEventBusEventData
        {
            Initial,
            ItemAdded,
            ProcessOccurred
        }

        private readonly string _hostServerConnectionString;

        public EventManagement(string hostServerConnectionString)
        {
            _hostServerConnectionString = hostServerConnectionString;
        }

        public bool CustomEventExists(string eventName)
        {
            var client = new Client();
            using (client.Connection = client.CreateConnection())
            {
                client.Connection.Open(_hostServerConnectionString);
                string eventsXml = client.GetCustomEventsPerFilter(eventName);
                // The filtered result may list other events, so only text exactly equal to the
                // name between a closing and an opening bracket counts, ignoring case; for the
                // name Order, a result holding only >OrderPlaced< gives false.
                return !string.IsNullOrEmpty(eventsXml) && eventsXml.IndexOf(">" + eventName + "<", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public void RegisterEvent(string eventName)
        {
            var authoring = new EventAuthoring();
            using (authoring.Connection = authoring.CreateConnection())
            {
                authoring.Connection.Open(_hostServerConnectionString);
                // The one name fills three of the event's text fields.
                authoring.UpdateCustomEvent(new CustomEvent(0, eventName, eventName, eventName, string.Empty, 1));
            }
        }
    }
}
