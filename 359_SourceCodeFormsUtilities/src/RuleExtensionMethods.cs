/*
 * Both methods scan a collection in order for the first item whose definition GUID matches,
 * returning null when the collection is null or nothing matches.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using System;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helpful methodes for the use with rules
    /// </summary>
    internal static class RuleExtensionMethods
    {
        internal static Event GetByDefinitionGuid(this EventCollection items, Guid definitionGuid)
        {
            if (items != null)
            {
                foreach (Event item in items)
                {
                    // Only rule-after-execute events count, so an event of another type with the
                    // same GUID is skipped.
                    if (item.DefinitionGuid.Equals(definitionGuid) && item.EventType == EventType.RuleAfterExecute) return item;
                }
            }

            return null;
        }

        internal static T GetByDefinitionGuid<P, T>(this BaseCollection<P, T> items, Guid definitionGuid) where P : BaseObject where T : BaseObject, IPredecessorSortable<T>
        {
            if (items != null)
            {
                foreach (T item in items)
                {
                    // There is no type filter here, so the first GUID match of any kind is
                    // returned.
                    if (item.DefinitionGuid == definitionGuid) return item;
                }
            }

            return default(T);
        }

    }
}
