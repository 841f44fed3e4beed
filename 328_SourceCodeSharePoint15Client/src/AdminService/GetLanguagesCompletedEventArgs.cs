/*
 * Carries the outcome of an asynchronous call to its completion handler. The base class holds the
 * error, cancel flag and user state.
 */
namespace SourceCode.SharePoint15.Client.AdminService
{
    using System;
    using System.ComponentModel;
    using System.Xml;

    /// <summary>
    /// The result of an asynchronous GetLanguages: the languages installed on the farm.
    /// </summary>
    public class GetLanguagesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetLanguagesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public XmlNode Result
        {
            get
            {
                // This throws when the call failed or was cancelled, so the results are read only
                // after success.
                this.RaiseExceptionIfNecessary();
                return (XmlNode)this.results[0];
            }
        }
    }
}
