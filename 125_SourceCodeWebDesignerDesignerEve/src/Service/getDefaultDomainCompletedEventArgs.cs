/*
 * Keeps the returned values of a finished asynchronous call; Result gives the first of them as a
 * string only after the call has proved successful.
 */
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service
{
    // Result of the Active Directory service's getDefaultDomain operation, as ActiveDirectoryWebServiceSoapClient raises it.
    public partial class getDefaultDomainCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public getDefaultDomainCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                // A null first element gives null, and any other non-string element makes the cast
                // throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
