using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events for DestinationRule objects from the Server to the K2Client Code.
    /// </summary>
    public class DestinationRuleEvents
    {
        /// <summary>
        /// Occurs when a DestinationRule is entered.
        /// </summary>
        public static event DestinationRuleStartedDelegate OnDestinationRuleStarted;

        /// <summary>
        /// Occurs when a DestinationRule has finished.
        /// </summary>
        public static event DestinationRuleCompletedDelegate OnDestinationRuleCompleted;

        internal static void DestinationRuleStartedEvent(DestinationRuleContext Ctxt)
        {
            // Copying to a local keeps a concurrent unsubscribe from causing a
            // NullReferenceException here.
            DestinationRuleStartedDelegate delg = OnDestinationRuleStarted;
            if (delg != null)
            {
                // Invocation is synchronous; a throwing handler prevents later handlers from
                // running.
                delg(Ctxt);
            }
        }

        internal static void DestinationRuleCompletedEvent(DestinationRuleContext Ctxt)
        {
            DestinationRuleCompletedDelegate delg = OnDestinationRuleCompleted;
            if (delg != null)
            {
                delg(Ctxt);
            }
        }
    }
}
