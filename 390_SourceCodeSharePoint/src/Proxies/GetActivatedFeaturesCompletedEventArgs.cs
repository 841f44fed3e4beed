using System;
using System.ComponentModel;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// The outcome of an asynchronous GetActivatedFeatures call of the SharePoint web service proxies, which
    /// GetActivatedFeaturesCompletedEventHandler hands on.
    /// </summary>
    public class GetActivatedFeaturesCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetActivatedFeaturesCompletedEventArgs(Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }
}
