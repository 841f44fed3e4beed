using System;
using System.ComponentModel;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// The outcome of an asynchronous CreateContentType call of the SharePoint web service proxies, which
    /// CreateContentTypeCompletedEventHandler hands on.
    /// </summary>
    public class CreateContentTypeCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CreateContentTypeCompletedEventArgs(Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }
}
