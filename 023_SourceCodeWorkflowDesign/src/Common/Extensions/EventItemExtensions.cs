/*
 * Reports whether an event item reaches its process through event and activity without any null
 * link.
 */
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Common.Extensions
{
    public static class EventItemExtensions
    {
        public static bool IsProcessAccessible(this EventItem item)
        {
            return item.Event != null && item.Event.Activity != null && item.Event.Activity.Process != null;
        }
    }
}
