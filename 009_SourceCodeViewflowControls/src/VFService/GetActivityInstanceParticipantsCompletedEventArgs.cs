/*
 * Carries the result of an asynchronous GetActivityInstanceParticipants call to its completion
 * handler; the answer is the first element of the results array.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    public class GetActivityInstanceParticipantsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public GetActivityInstanceParticipantsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's answer; throws the call's error if it failed.</summary>
        public string Result
        {
            get
            {
                // A cancelled call throws InvalidOperationException here instead of returning a
                // value.
                base.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
