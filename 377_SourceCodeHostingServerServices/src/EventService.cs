/*
 * Registers named events and calls their subscribers, keyed by publisher type name and event name
 * without regard to case. An event must be registered before anyone can subscribe to it or raise
 * it. Every access to the dictionary holds the lock on it. RaiseEvent copies the subscriber list
 * under that lock and calls the subscribers after releasing it. Unload forgets every event and
 * subscriber.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Services
{
    /// <summary>
    /// The host's event service: hosted types register the events they publish by their type name,
    /// others subscribe to them, and a raised event is handed to each subscriber in turn. Hosted
    /// types find it by this type's name or by IEventService.
    /// </summary>
    [ServiceInterfaceType(typeof(IEventService))]
    public class EventService : HostableService, IEventService
    {
        /// <summary>
        /// Keys ignore case, so ("Orders", "Created") and ("orders", "CREATED") name the same
        /// event.
        /// </summary>
        private readonly Dictionary<string, List<EventServiceDelegate>> _events = new Dictionary<string, List<EventServiceDelegate>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The event service needs neither marshalling object, so Init keeps nothing.
        /// </summary>
        public override void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
        }

        public void RegisterEvent(string publisherTypeName, string eventName)
        {
            lock (_events)
            {
                // Registering an event again keeps its existing subscribers.
                if (!_events.ContainsKey(Key(publisherTypeName, eventName)))
                {
                    _events.Add(Key(publisherTypeName, eventName), new List<EventServiceDelegate>());
                }
            }
        }

        public void SubscribeEvent(string publisherTypeName, string eventName, EventServiceDelegate callback)
        {
            lock (_events)
            {
                List<EventServiceDelegate> subscribers;
                if (!_events.TryGetValue(Key(publisherTypeName, eventName), out subscribers))
                {
                    // Subscribing before the publisher has registered the event throws.
                    throw new InvalidOperationException(string.Format("The event {0} of {1} is not registered.", eventName, publisherTypeName));
                }
                subscribers.Add(callback);
            }
        }

        public void UnsubscribeEvent(string publisherTypeName, string eventName, EventServiceDelegate callback)
        {
            lock (_events)
            {
                List<EventServiceDelegate> subscribers;
                if (_events.TryGetValue(Key(publisherTypeName, eventName), out subscribers))
                {
                    // List.Remove drops only the first equal delegate, so a callback subscribed
                    // twice needs two unsubscribes. An unknown event is ignored.
                    subscribers.Remove(callback);
                }
            }
        }

        public void RaiseEvent(string publisherTypeName, string eventName, object eventData)
        {
            EventServiceDelegate[] subscribers;
            lock (_events)
            {
                List<EventServiceDelegate> list;
                if (!_events.TryGetValue(Key(publisherTypeName, eventName), out list))
                {
                    throw new InvalidOperationException(string.Format("The event {0} of {1} is not registered.", eventName, publisherTypeName));
                }
                // Working from a snapshot lets a subscriber subscribe, unsubscribe or raise events
                // without deadlocking; such changes take effect on the next raise.
                subscribers = list.ToArray();
            }
            foreach (EventServiceDelegate subscriber in subscribers)
            {
                // Subscribers run in subscription order on the raising thread. An exception from
                // one skips the rest and reaches the caller.
                subscriber(eventData);
            }
        }

        public bool IsEventRegistered(string publisherTypeName, string eventName)
        {
            lock (_events)
            {
                return _events.ContainsKey(Key(publisherTypeName, eventName));
            }
        }

        public override void Unload()
        {
            lock (_events)
            {
                // After this, raising or subscribing to any event throws until it is registered
                // again.
                _events.Clear();
            }
            base.Unload();
        }

        private static string Key(string publisherTypeName, string eventName)
        {
            // Example: ("Orders", "Created") gives the key "Orders|Created".
            return publisherTypeName + "|" + eventName;
        }
    }
}
