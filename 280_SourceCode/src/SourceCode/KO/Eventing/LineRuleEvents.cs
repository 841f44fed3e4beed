using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for LineRule objects from the Server to the K2Client Code.
    /// </summary>
    public class LineRuleEvents
    {
        /// <summary>
        /// Occurs when a LineRule is entered.
        /// </summary>
        public static event LineRuleStartedDelegate OnLineRuleStarted;

        /// <summary>
        /// Occurs when a LineRule has finished.
        /// </summary>
        public static event LineRuleCompletedDelegate OnLineRuleCompleted;

        internal static void LineRuleStartedEvent(LineRuleContext Ctxt)
        {
            // Using a local copy avoids a NullReferenceException if the last handler unsubscribes
            // after the check.
            LineRuleStartedDelegate delg = OnLineRuleStarted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }


        internal static void LineRuleCompletedEvent(LineRuleContext Ctxt)
        {
            // Handlers run synchronously in order; an exception stops later handlers and reaches
            // the caller.
            LineRuleCompletedDelegate delg = OnLineRuleCompleted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }
    }
}
