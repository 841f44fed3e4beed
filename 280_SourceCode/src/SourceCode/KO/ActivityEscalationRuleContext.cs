using System;
using System.Runtime.ExceptionServices;

namespace SourceCode.KO
{
    /// <summary>
    /// This is an activity escalation context
    /// </summary>
    public class ActivityEscalationRuleContext : EscalationRuleContext
    {
        /// <summary>
        /// Constructs an activity rule context for the given escalation instance.
        /// </summary>
        /// <param name="instance">The activity escalation instance.</param>
        internal ActivityEscalationRuleContext(ActivityEscalationInstance instance)
            : base(instance)
        {
        }
        
        /// <summary>
        /// Dispose the escalation context.
        /// </summary>
        private void Dispose1()
        {
            Dispose2();
            System.GC.SuppressFinalize(this);
        }
        void Dispose2()
        {
        }

        /// <summary>
        /// This attribute lets corrupted-state exceptions reach this method's handlers under .NET
        /// Framework 4.8.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // On an explicit dispose the finalizer is suppressed and the base class is still
                // disposed in the finally block, even if the local cleanup throws.
                try { Dispose1(); }
                finally { base.Dispose(true); }
            }
            else
            {
                // The finalizer path runs only the local cleanup, not the finalizer suppression,
                // and base disposal still follows in the finally block.
                try { Dispose2(); }
                finally { base.Dispose(false); }
            }
        }
     }
}
