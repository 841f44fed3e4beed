/*
 * Walks an item tree and collects every GUID value in it, whether held as a Guid or as a GUID
 * string, and maps each GUID to one chosen ValueRef. DiscoverIds is the entry point. It creates a
 * visitor, runs Begin on the item, and copies the collected map into a read-only dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
    internal class IdDiscoveryVisitor : VisitorBase
    {
        private sealed class IdInfo
        {
            public ValueRef ValueRef;
            public int Level;
        }

        /// <summary>
        /// For each GUID, holds the occurrence kept so far and the visitor Level at which it was
        /// seen.
        /// </summary>
        private Dictionary<Guid, IdInfo> _discoveredIds = new Dictionary<Guid, IdInfo>();

        private IdDiscoveryVisitor()
        {
        }

        protected override void OnVisit(ValueRef item)
        {
            Guid id;
            var value = item.Value;
            // Only strings shorter than 50 characters are tried as GUIDs, so longer text is never
            // counted as an id.
            if (value is String && ((String) value).Length < 50 && Guid.TryParse((String) value, out id))
                value = id;

            if (value is Guid)
            {
                var store = true;

                if (_discoveredIds.ContainsKey((Guid) value))
                {
                    var di = _discoveredIds[(Guid) value];
                    var wasRef = di.ValueRef.ParentItem is RefBase;
                    var currentIsRef = item.ParentItem is RefBase;
                    // && binds tighter than ||. A later occurrence therefore wins when the kept
                    // one sits under a RefBase and the new one does not, or when both are the same
                    // kind and the new one has a smaller Level. For example, a kept non-ref at
                    // Level 3 and a new non-ref at Level 1 give store = true.
                    store = (wasRef && !currentIsRef) || (di.Level > Level) && wasRef == currentIsRef;
                }

                if (store)
                    _discoveredIds[(Guid) value] = new IdInfo {ValueRef = item, Level = Level};
            }
            base.OnVisit(item);
        }

        public static IReadOnlyDictionary<Guid, ValueRef> DiscoverIds(INamedItem item)
        {
            // The results are copied out before the visitor is disposed, so the returned
            // dictionary does not share the visitor's internal map.
            using (var visitor = new IdDiscoveryVisitor())
            {
                visitor.Begin(item);
                var dict = new Dictionary<Guid, ValueRef>();
                foreach (var kvp in visitor._discoveredIds)
                    dict.Add(kvp.Key, kvp.Value.ValueRef);
                return new ReadOnlyDictionary<Guid, ValueRef>(dict);
            }
        }
    }
}
