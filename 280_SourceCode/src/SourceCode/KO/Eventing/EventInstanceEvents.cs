using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise EventInstance Events from the Server to the K2Client Code.
    /// </summary>
    public class EventInstanceEvents
    {
        /// <summary>
        /// Occurs when an Event Instance is made available.
        /// </summary>
        public static event EventStartedDelegate OnEventStarted;

        /// <summary>
        /// Occurs when an Event Instance is activated.
        /// </summary>
        public static event EventActiveDelegate OnEventActive;

        /// <summary>
        /// Occurs when an Event Instance is completed.
        /// </summary>
        public static event EventCompletedDelegate OnEventCompleted;

        /// <summary>
        /// Raises the EventStart event.
        /// </summary>
        /// <param name="EventInst">The EventInstance object.</param>
        internal static void EventStartedEvent(EventInstance EventInst)
        {
            // Reading the event into a local once keeps a concurrent unsubscribe from nulling it
            // between check and call.
            EventStartedDelegate delg = OnEventStarted;
            if (delg != null)
            {
                // The same EventInstance is passed to every handler in turn, on the calling
                // thread.
                delg(EventInst);
            }
        }

        internal static void EventActiveEvent(EventInstance EventInst)
        {
            // Same local snapshot pattern as the other raisers, so removal of the last handler
            // mid-call is harmless.
            EventActiveDelegate delg = OnEventActive;
            if (delg != null)
            {
                delg(EventInst);
            }
        }

        /// <summary>
        /// Raises the EventCompleted event.
        /// </summary>
        /// <param name="EventInst">The EventInstance object.</param>
        internal static void EventCompletedEvent(EventInstance EventInst)
        {
            // The local copy keeps the null check valid even if handlers are removed concurrently.
            EventCompletedDelegate delg = OnEventCompleted;
            if (delg != null)
            {
                delg(EventInst);
            }
        }
    }
}
