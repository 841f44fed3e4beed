using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    /// <summary>
    /// The email action that will be executed by the event extension.
    /// </summary>
    public class EventEmailEscalationAction : EmailEscalationActionBase, IExtenderExecution<EventEscalationActionContext>
    {
		#region Fields
		/// <summary>
		/// Set by Run before the base pipeline, which calls the recipient overrides that read it.
		/// </summary>
		private EventEscalationActionContext _eventContext;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EventEmailEscalationAction"/> class.
        /// </summary>
        public EventEmailEscalationAction()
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
        public void Run(EventEscalationActionContext context, IResolverContext resolver)
        {
			if (context == null)
				throw new ArgumentNullException("context");
			if (resolver == null)
				throw new ArgumentNullException("resolver");

			//set
			this._eventContext = context;

			//launch
			base.Run(_eventContext, resolver);
        }

		internal override void ConfigureToDestination()
		{
			if (_resolver.ResolveValue<bool>("ToDestinationUser"))
			{
				ActivityInstance ai = _eventContext.EventInstance.ActivityInstanceDestination.ActivityInstance;
				// Only the event's own destination user is added, and only for activities that are
				// neither single-instance nor slot-instance.
				if (!ai.SingleInstance && !ai.SlotInstance)
				{
					EmailMessage.To.Add(_eventContext.EventInstance.ActivityInstanceDestination.User.Email);
				}
			}
		}

		internal override void ConfigureToOriginator()
		{
			if (this._resolver.ResolveValue<bool>("ToOriginator"))
			{
				EmailMessage.To.Add(_eventContext.ProcessInstance.Originator.Email);
            }
		}
		#endregion
	}
}
