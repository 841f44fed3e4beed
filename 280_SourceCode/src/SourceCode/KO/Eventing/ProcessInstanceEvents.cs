using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise ProcessInstance Events from the Server to the K2Client Code.
    /// </summary>
    public class ProcessInstanceEvents
    {
        /// <summary>
        /// Occurs when a new Process Instance is started.
        /// </summary>
        public static event ProcessStartedDelegate OnProcessStarted;

        /// <summary>
        /// Occurs when a Process Instance is completed.
        /// </summary>
        public static event ProcessCompletedDelegate OnProcessCompleted;

        /// <summary>
        /// Occurs when a Process Instance is Terminated.
        /// </summary>
        public static event ProcessTerminatedDelegate OnProcessTerminated;

        /// <summary>
        /// Occurs when an error is raised in the current Process Instance.
        /// </summary>
        public static event ProcessErrorDelegate OnProcessError;

        /// <summary>
        /// Raises the ProcessStartedEvent event.
        /// </summary>
        /// <param name="ProcInst"></param>
        internal static void ProcessStartedEvent(ProcessInstance ProcInst)
        {
            // The event is copied to a local before the null check so a concurrent unsubscribe
            // cannot null it between the check and the call.
            ProcessStartedDelegate delg = OnProcessStarted;
            if (delg != null)
            {
                // Handlers run synchronously on the caller's thread, and an exception from one
                // stops the remaining handlers and reaches the caller.
                delg(ProcInst);
            }
        }

        /// <summary>
        /// Raises the ProcessCompletedEvent event.
        /// </summary>
        /// <param name="ProcInst"></param>
        internal static void ProcessCompletedEvent(ProcessInstance ProcInst)
        {
            ProcessCompletedDelegate delg = OnProcessCompleted;
            if (delg != null)
            {
                delg(ProcInst);
            }
        }

        /// <summary>
        /// Raises the ProcessTerminatedEvent event.
        /// </summary>
        /// <param name="ProcInst"></param>
        internal static void ProcessTerminatedEvent(ProcessInstance ProcInst)
        {
            ProcessTerminatedDelegate delg = OnProcessTerminated;
            if (delg != null)
            {
                delg(ProcInst);
            }
        }

        /// <summary>
        /// Raises the ProcessError event.
        /// </summary>
        /// <param name="e"></param>
        internal static void ProcessErrorEvent(ProcessInstanceErrorEventArgs e)
        {
            // Handlers receive the same ProcessInstanceErrorEventArgs instance; if one disposes
            // it, later handlers see null fields.
            ProcessErrorDelegate delg = OnProcessError;
            if (delg != null)
            {
                delg(e);
            }
        }

        /// <summary>
        /// Has no body and raises nothing.
        /// </summary>
        internal static void test()
        {
        }
    }
}
