/*
 * Shared base for escalation emails: Run checks its arguments and starts the EmailItem pipeline
 * with the process instance's logger, and the destination step adds the resolved To, Cc and Bcc
 * fields before the subclass's destination-user and originator recipients.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    public abstract class EmailEscalationActionBase : EmailItem
    {
        protected EmailEscalationActionBase()
        {
        }

        internal abstract void ConfigureToDestination();

        internal abstract void ConfigureToOriginator();

        internal void Run(EscalationActionContextBase context, IResolverContext resolver)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (resolver == null)
                throw new ArgumentNullException("resolver");

            // No process identifier is passed here, so SendEmail receives the empty default.
            Run(resolver, context.ProcessInstance.Logger);
        }

        internal override void ConfigureDestinations()
        {
            base.ConfigureDestinations();
            ConfigureToDestination();
            ConfigureToOriginator();
        }
    }
}
