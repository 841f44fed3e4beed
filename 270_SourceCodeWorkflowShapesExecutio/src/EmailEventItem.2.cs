using System;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    /// <summary>
    /// The email event item that will be executed by the event extension.
    /// </summary>
    public class EmailEventItem : EmailItem, IExtenderExecution<ServerEventContext>
    {
		#region Fields
		private ServerEventContext _context;
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="EmailEventItem"/> class.
		/// </summary>
		public EmailEventItem()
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
        public void Run(ServerEventContext context, IResolverContext resolver)
        {
			if (context == null)
				throw new ArgumentNullException("context");
			if (resolver == null)
				throw new ArgumentNullException("resolver");

			// Kept for the recipient methods, which run later inside the base Run pipeline.
			this._context = context;

            //set
            string processInstanceIdentifier = String.Format(@"Workflow= '{0}', PID= '{1}', Event= '{2}', Activity= '{3}'",
				context.ProcessInstance.Process.FullName,
				context.ProcessInstance.ID,
                context?.EventInstance?.Event.Name,
                context?.ActivityInstanceDestination?.Activity.DisplayName);


            //launch
            Run(resolver, context.ProcessInstance.Logger, processInstanceIdentifier);
        }

		internal override void ConfigureDestinations()
		{
			base.ConfigureDestinations();

			ConfigureToDestination();
			ConfigureToOriginator();
		}

		internal void ConfigureToDestination()
		{
			if (this._resolver.ResolveValue<bool>("ToDestinationUser"))
			{
				// For a single-instance activity every destination user is added; otherwise only
				// the destination this event runs for.
				if (_context.ActivityInstanceDestination.ActivityInstance.SingleInstance)
				{
					foreach (ActivityInstanceDestination dest in _context.ActivityInstanceDestination.ActivityInstance.Destinations)
					{
						EmailMessage.To.Add(dest.User.Email);
					}
				}
				else
				{
					// A non-single-instance event needs its own destination user, so a missing one
					// stops the send with an exception.
					if (_context.ActivityInstanceDestination.User == null)
						throw new Exception("Activity instance destination not available.");

					EmailMessage.To.Add(_context.ActivityInstanceDestination.User.Email);
				}
			}
		}

		internal void ConfigureToOriginator()
		{
			if (this._resolver.ResolveValue<bool>("ToOriginator"))
			{
				EmailMessage.To.Add(_context.ProcessInstance.Originator.Email);
			}
		}
		#endregion
	}
}
