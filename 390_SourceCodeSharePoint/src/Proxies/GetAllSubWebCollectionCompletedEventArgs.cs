using System;
using System.ComponentModel;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// The outcome of an asynchronous GetAllSubWebCollection call of the SharePoint web service proxies, which
    /// GetAllSubWebCollectionCompletedEventHandler hands on.
    /// </summary>
    public class GetAllSubWebCollectionCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetAllSubWebCollectionCompletedEventArgs(Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }
}
