using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise ActivityInstance Events from the Server to the K2Client Code.
    /// </summary>
    public class ActivityInstanceEvents
    {
        /// <summary>
        /// Occurs when an Activity Instance is started.
        /// </summary>
        public static event ActivityStartedDelegate OnActivityStarted;

        /// <summary>
        /// Occurs when an Activity Instance is completed.
        /// </summary>
        public static event ActivityCompletedDelegate OnActivityCompleted;

        /// <summary>
        /// Raises the ActivityStartedEvent event.
        /// </summary>
        /// <param name="ActInst">The ActivityInstance object.</param>
        internal static void ActivityStartedEvent(ActivityInstance ActInst)
        {
            // Reading the static event into a local first keeps the null check and the invocation
            // on the same delegate.
            ActivityStartedDelegate delg = OnActivityStarted;
            if (delg != null)
            {
                // Handlers run in subscription order on the calling thread; a throwing handler
                // skips the rest.
                delg(ActInst);
            }
        }

        /// <summary>
        /// Raises the ActivityCompletedEvent event.
        /// </summary>
        /// <param name="ActInst">The ActivityInstance object.</param>
        internal static void ActivityCompletedEvent(ActivityInstance ActInst)
        {
            ActivityCompletedDelegate delg = OnActivityCompleted;
            if (delg != null)
            {
                delg(ActInst);
            }
        }
    }
}
