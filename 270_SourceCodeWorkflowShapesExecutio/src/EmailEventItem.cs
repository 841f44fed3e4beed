/*
 * Sends an email for a server event. Run keeps the event context and builds a label naming the
 * workflow, process instance, event and activity. It then runs the EmailItem pipeline and passes
 * that label through to the send. The destination step adds the resolved To, Cc and Bcc addresses
 * first, then destination users and the process originator when their flags resolve true.
 */
using System;
using System.Globalization;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.Shapes.Execution.Mail
{
    public class EmailEventItem : EmailItem, IExtenderExecution<ServerEventContext>
    {
        private ServerEventContext _context;

        #region Constructors

        public EmailEventItem()
        {
        }

        #endregion Constructors

        public void Run(ServerEventContext context, IResolverContext resolver)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (resolver == null) throw new ArgumentNullException("resolver");

            // Must be stored before the pipeline starts, because ConfigureToDestination and
            // ConfigureToOriginator read it while recipients are added.
            _context = context;

            // Builds a label that goes to the sender. A missing event or destination gives an
            // empty part, e.g. "Workflow= 'X', PID= '42', Event= '', Activity= ''". The context
            // comes from the server's app domain: Mono calls the members of a ?. chain on the
            // remoting proxy itself, so each is read through a plain member access.
            string processInstanceIdentifier = String.Format(
                CultureInfo.InvariantCulture,
                "Workflow= '{0}', PID= '{1}', Event= '{2}', Activity= '{3}'",
                context.ProcessInstance.Process.FullName,
                context.ProcessInstance.ID,
                context.EventInstance == null ? null : context.EventInstance.Event.Name,
                context.ActivityInstanceDestination == null ? null : context.ActivityInstanceDestination.Activity.DisplayName);

            // The label and the process instance's logger are passed on to SmtpMail.Send by
            // SendEmail.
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
            bool naBool = _resolver.ResolveValue<bool>("ToDestinationUser");

            if (naBool)
            {
                // For a single-instance activity every destination of the activity instance is
                // mailed. Otherwise only this event's own destination user is mailed, and a
                // missing user raises an exception instead of adding nobody.
                if (_context.ActivityInstanceDestination.ActivityInstance.SingleInstance)
                {
                    foreach (ActivityInstanceDestination currInstance in _context.ActivityInstanceDestination.ActivityInstance.Destinations)
                    {
                        EmailMessage.To.Add(currInstance.User.Email);
                    }
                }
                else
                {
                    if (_context.ActivityInstanceDestination.User == null)
                    {
                        throw new Exception("Activity instance destination not available.");
                    }
                    EmailMessage.To.Add(_context.ActivityInstanceDestination.User.Email);
                }
            }
        }

        internal void ConfigureToOriginator()
        {
            // The originator goes onto the To list after any destination users, so it appears
            // after them.
            bool naBool = _resolver.ResolveValue<bool>("ToOriginator");
            if (naBool)
            {
                EmailMessage.To.Add(_context.ProcessInstance.Originator.Email);
            }
        }
    }
}
