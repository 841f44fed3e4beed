using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    /// <summary>
    /// The email escalation action that will be executed by the action extension.
    /// </summary>
    public class EmailEscalationAction : EmailEscalationActionBase, IExtenderExecution<ActivityEscalationActionContext>
    {
		#region Fields
		/// <summary>
		/// Set by Run before the base pipeline starts; the To overrides read it during
		/// ConfigureDestinations.
		/// </summary>
		private ActivityEscalationActionContext _activityContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailEscalationAction"/> class.
        /// </summary>
        public EmailEscalationAction()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="resolver">The resolver.</param>
        /// <exception cref="ArgumentNullException">If the context or resolver parameters are null.</exception>
        public void Run(ActivityEscalationActionContext context, IResolverContext resolver)
        {
			if (context == null)
				throw new ArgumentNullException("context");
			if (resolver == null)
				throw new ArgumentNullException("resolver");

			//set
			this._activityContext = context;

            //launch
            base.Run(_activityContext, resolver);
        }

		internal override void ConfigureToDestination()
		{
			// Destination users are added only when the activity is not single-instance; with no
			// activity context no destination users are added.
			if (this._resolver.ResolveValue<bool>("ToDestinationUser") && _activityContext != null && !_activityContext.ActivityInstance.SingleInstance)
			{
				foreach (ActivityInstanceDestination dest in _activityContext.ActivityInstance.Destinations)
				{
					// Each destination's user email is appended to To after any addresses from the
					// configured To field.
					EmailMessage.To.Add(dest.User.Email);
				}
			}
		}

		internal override void ConfigureToOriginator()
		{
			if (this._resolver.ResolveValue<bool>("ToOriginator"))
			{
				// Unlike ConfigureToDestination, this does not check _activityContext for null, so
				// it must be set by Run first.
				EmailMessage.To.Add(_activityContext.ProcessInstance.Originator.Email);
			}
		}
		#endregion
	}
}
