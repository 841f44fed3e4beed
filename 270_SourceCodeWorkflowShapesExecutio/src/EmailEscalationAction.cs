/*
 * Sends an escalation email for an activity. Run stores the activity context and then passes
 * control to the shared escalation Run, which builds and sends the message through the EmailItem
 * steps. During that work the base class calls the two overrides below to add recipients, and both
 * overrides read the stored context, so Run must set it before handing off.
 */
using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    public class EmailEscalationAction : EmailEscalationActionBase, IExtenderExecution<ActivityEscalationActionContext>
    {
        private ActivityEscalationActionContext _activityContext;

        #region Constructors

        public EmailEscalationAction()
        {
        }

        #endregion Constructors

        public void Run(ActivityEscalationActionContext context, IResolverContext resolver)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (resolver == null) throw new ArgumentNullException("resolver");

            _activityContext = context;
            base.Run(_activityContext, resolver);
        }

        internal override void ConfigureToDestination()
        {
            bool naBool = _resolver.ResolveValue<bool>("ToDestinationUser");
            // Destination users are added only when "ToDestinationUser" resolves true, a context
            // is present and the activity is not single-instance; in that case every destination's
            // user email goes onto the To list.
            if (naBool && (_activityContext != null) && !_activityContext.ActivityInstance.SingleInstance)
            {
                foreach (ActivityInstanceDestination activityInstanceDestination in _activityContext.ActivityInstance.Destinations)
                {
                    EmailMessage.To.Add(activityInstanceDestination.User.Email);
                }
            }
        }

        internal override void ConfigureToOriginator()
        {
            bool bNoEnforce = _resolver.ResolveValue<bool>("ToOriginator");
            if (bNoEnforce)
            {
                EmailMessage.To.Add(_activityContext.ProcessInstance.Originator.Email);
            }
        }
    }
}
