/*
 * Holds an activity ID and caller name for one logged request. Start switches the thread's
 * activity ID, and Dispose restores the previous one.
 */
using System;
using System.Diagnostics.Tracing;

namespace SourceCode.Web.Api.Scim.Logging
{
    public struct ScimApiLoggingScope : IDisposable
    {
        public Guid ActivityID { get; private set; }
        public Guid PreviousActivityID { get; private set; }
        public string Caller { get; private set; }

        /// <summary>
        /// Because Start mutates the struct, it must be called on a variable and not on a copy. For
        /// example, T = UsersController with caller "Get" gives "UsersController.Get".
        /// </summary>
        public void Start<T>(string caller)
        {
            Caller = typeof(T).Name;
            if (caller != null)
                Caller += '.' + caller;

            ActivityID = Guid.NewGuid();
            PreviousActivityID = EventSource.CurrentThreadActivityId;
            EventSource.SetCurrentThreadActivityId(ActivityID);
        }

        public void Dispose()
        {
            EventSource.SetCurrentThreadActivityId(PreviousActivityID);
        }
    }
}
