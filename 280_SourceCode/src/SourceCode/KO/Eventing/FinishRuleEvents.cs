using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for ActivityFinishRule objects from the Server to the K2Client Code.
    /// </summary>
    public class FinishRuleEvents
    {
        /// <summary>
        /// Occurs when an ActivityFinishRule is entered.
        /// </summary>
        public static event FinishRuleStartedDelegate OnFinishRuleStarted;

        /// <summary>
        /// Occurs when an ActivityFinishRule has finished.
        /// </summary>
        public static event FinishRuleCompletedDelegate OnFinishRuleCompleted;

        /// <summary>
        /// Raises the FinishRuleStarted event.
        /// </summary>
        /// <param name="context">The ActivityFinishRuleContext object.</param>
        internal static void FinishRuleStartedEvent(ActivityFinishRuleContext context)
        {
            // The local copy guards against the event being emptied by another thread after the
            // null check.
            FinishRuleStartedDelegate delg = OnFinishRuleStarted;
            if (delg != null)
            {
                // Every subscriber receives the same context object, so changes one handler makes
                // are visible to the next.
                delg(context);
            }
        }

        /// <summary>
        /// Raises the FinishRuleCompleted event
        /// </summary>
        /// <param name="context">The ActivityFinishRuleContext object.</param>
        internal static void FinishRuleCompletedEvent(ActivityFinishRuleContext context)
        {
            FinishRuleCompletedDelegate delg = OnFinishRuleCompleted;
            if (delg != null)
            {
                delg(context);
            }
        }
    }
}
