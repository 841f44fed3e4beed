/*
 * Exposes one Completed event that callers trigger through RaiseOnCompleted, which passes
 * EventArgs.Empty to each subscriber.
 */
using System;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    public class EventManager
    {
        public delegate void CompleteHandler(EventArgs e);

        public event CompleteHandler Completed;

        public void RaiseOnCompleted()
        {
            this.OnCompleted(EventArgs.Empty);
        }

        protected virtual void OnCompleted(EventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // snapshot of subscribers.
            CompleteHandler completedHandler = this.Completed;
            if (completedHandler != null)
            {
                completedHandler(e);
            }
        }
    }
}
