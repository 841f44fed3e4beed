/*
 * Tracks events by the triple of their definition, instance and sub-form Guids rather than by the
 * event's own Guid, so an event can be matched in another state or definition that reuses those
 * three Guids.
 */
using SourceCode.Forms.Authoring.Eventing;
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
    public class StateEventLookup
    {
        private HashSet<Key<Guid, Guid, Guid>> _eventIds;

        public StateEventLookup()
        {
            _eventIds = new HashSet<Key<Guid, Guid, Guid>>();
        }

        public void Add(Event ev)
        {
            _eventIds.Add(GetLookupFromEvent(ev));
        }

        /// <summary>
        /// Returns false and leaves the set unchanged when the triple is already present.
        /// </summary>
        public bool TryAdd(Event ev)
        {
            var key = GetLookupFromEvent(ev);
            var result = !_eventIds.Contains(key);

            if (result)
            {
                _eventIds.Add(GetLookupFromEvent(ev));
            }

            return result;
        }

        public bool Contains(Event ev)
        {
            var key = GetLookupFromEvent(ev);
            return _eventIds.Contains(key);
        }

        private static Key<Guid, Guid, Guid> GetLookupFromEvent(Event ev)
        {
            return new Key<Guid, Guid, Guid>(ev.DefinitionGuid, ev.InstanceGuid, ev.SubFormGuid);
        }
    }
}
