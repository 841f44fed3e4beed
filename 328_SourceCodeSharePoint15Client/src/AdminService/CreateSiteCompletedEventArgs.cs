namespace SourceCode.SharePoint15.Client.AdminService
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The result of an asynchronous CreateSite: the URL of the new site.
    /// </summary>
    public class CreateSiteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal CreateSiteCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
