/*
 * Sends an escalation email for an event. Run stores the event context and then runs the shared
 * escalation pipeline, which calls the two overrides below while adding recipients.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    public class EventEmailEscalationAction : EmailEscalationActionBase, IExtenderExecution<EventEscalationActionContext>
    {
        private EventEscalationActionContext _eventContext;

        #region Constructors

        public EventEmailEscalationAction()
        {
        }

        #endregion Constructors

        public void Run(EventEscalationActionContext context, IResolverContext resolver)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (resolver == null) throw new ArgumentNullException("resolver");

            _eventContext = context;
            base.Run(_eventContext, resolver);
        }

        internal override void ConfigureToDestination()
        {
            bool naBool = _resolver.ResolveValue<bool>("ToDestinationUser");
            if (naBool)
            {
                ActivityInstance activityInstance = _eventContext.EventInstance.ActivityInstanceDestination.ActivityInstance;
                // The event's destination user is added only when "ToDestinationUser" resolves
                // true and its activity instance is neither single-instance nor a slot instance;
                // otherwise the flag adds nobody.
                if (!activityInstance.SingleInstance && !activityInstance.SlotInstance)
                {
                    EmailMessage.To.Add(_eventContext.EventInstance.ActivityInstanceDestination.User.Email);
                }
            }
        }

        internal override void ConfigureToOriginator()
        {
            bool naBool = _resolver.ResolveValue<bool>("ToOriginator");
            if (naBool)
            {
                // The originator is added after any destination user, reached through the process
                // instance rather than the event.
                EmailMessage.To.Add(_eventContext.ProcessInstance.Originator.Email);
            }
        }
    }
}
