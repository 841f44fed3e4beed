using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for StartRule objects from the Server to the K2Client Code.
    /// </summary>
    public class StartRuleEvents
    {
        /// <summary>
        /// Occurs when a StartRule is entered.
        /// </summary>
        public static event StartRuleStartedDelegate OnStartRuleStarted;

        /// <summary>
        /// Occurs when a StartRule has finished.
        /// </summary>
        public static event StartRuleCompletedDelegate OnStartRuleCompleted;


        internal static void StartRuleStartedEvent(StartRuleContext Ctxt)
        {
            // The event is read once into a local so the null test and the call use the same
            // delegate.
            StartRuleStartedDelegate delg = OnStartRuleStarted;
            if (delg != null)
            {
                // Subscribers share one context instance and run in the order they were added.
                delg(Ctxt);
            }
        }

        internal static void StartRuleCompletedEvent(StartRuleContext Ctxt)
        {
            StartRuleCompletedDelegate delg = OnStartRuleCompleted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }
    }
}
