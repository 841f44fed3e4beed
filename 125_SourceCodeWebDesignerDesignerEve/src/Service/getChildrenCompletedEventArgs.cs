/*
 * Holds the values an asynchronous call returned and hands back the first one as a string after
 * confirming the call completed without error.
 */
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service
{
    // Result of the Active Directory service's getChildren operation, as ActiveDirectoryWebServiceSoapClient raises it.
    public partial class getChildrenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public getChildrenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows the call's error wrapped in an exception, or throws if the call was
                // cancelled, before results is touched.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
