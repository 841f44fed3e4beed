using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for SucceedingRule objects from the Server to the K2Client Code.
    /// </summary>
    public class SucceedingRuleEvents
    {
        /// <summary>
        /// Occurs when a SucceedingRule is entered.
        /// </summary>
        public static event SucceedingRuleStartedDelegate OnSucceedingRuleStarted;

        /// <summary>
        /// Occurs when a SucceedingRule has finished.
        /// </summary>
        public static event SucceedingRuleCompletedDelegate OnSucceedingRuleCompleted;

        internal static void SucceedingRuleStartedEvent(SucceedingRuleContext Ctxt)
        {
            // The local snapshot keeps the null check and the call consistent if handlers change
            // concurrently.
            SucceedingRuleStartedDelegate delg = OnSucceedingRuleStarted;
            if (delg != null)
            {
                // Handlers run synchronously on this thread and share the same context object.
                delg(Ctxt);
            }
        }

        internal static void SucceedingRuleCompletedEvent(SucceedingRuleContext Ctxt)
        {
            SucceedingRuleCompletedDelegate delg = OnSucceedingRuleCompleted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }
    }
}
