using System;
using System.ComponentModel;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// The outcome of an asynchronous DeleteContentType call of the SharePoint web service proxies, which
    /// DeleteContentTypeCompletedEventHandler hands on.
    /// </summary>
    public class DeleteContentTypeCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DeleteContentTypeCompletedEventArgs(Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }
}
