/*
 * Packages the outcome of an asynchronous mailbox-database request: the raw result array plus the
 * base class's error, cancellation flag and caller state.
 */
namespace SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService
{
    public class GetMailboxDatabasesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetMailboxDatabasesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                // Slot zero is cast to string only after the base check has let a successful call
                // through.
                return (string)this.results[0];
            }
        }
    }
}
