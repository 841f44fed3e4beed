using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for PrecedingRule objects from the Server to the K2Client Code.
    /// </summary>
    public class PrecedingRuleEvents
    {
        /// <summary>
        /// Occurs when a PrecedingRule is entered.
        /// </summary>
        public static event PrecedingRuleStartedDelegate OnPrecedingRuleStarted;

        /// <summary>
        /// Occurs when a PrecedingRule has finished.
        /// </summary>
        public static event PrecedingRuleCompletedDelegate OnPrecedingRuleCompleted;

        internal static void PrecedingRuleStartedEvent(PrecedingRuleContext Ctxt)
        {
            // Taking a local copy of the event avoids a race with unsubscription between the check
            // and the call.
            PrecedingRuleStartedDelegate delg = OnPrecedingRuleStarted;
            if (delg != null)
            {
                // Handlers run synchronously; an exception propagates to the code raising the
                // event.
                delg(Ctxt);
            }
        }

        internal static void PrecedingRuleCompletedEvent(PrecedingRuleContext Ctxt)
        {
            PrecedingRuleCompletedDelegate delg = OnPrecedingRuleCompleted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }
    }
}
