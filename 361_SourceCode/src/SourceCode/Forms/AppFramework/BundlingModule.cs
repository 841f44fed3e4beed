using System;
using System.Web;
using System.Web.Optimization;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Registers bundling set-up on every request after authentication.
    /// </summary>
    public class BundlingModule : IHttpModule
    {

        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.PostAuthenticateRequest += OnPostAuthenticateRequest;
        }

        /// <summary>
        /// Runs on every request, so BundlingUtility.Init is called repeatedly and has to cope with
        /// that.
        /// </summary>
        private void OnPostAuthenticateRequest(object sender, EventArgs e)
        {        
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerDebug, nameof(BundlingModule), nameof(OnPostAuthenticateRequest), "Start");
            BundlingUtility.Init(HttpContext.Current); // This is safer than using the HttpContext.Current.Request since the HttpContext.Current might be changing due to server transfers or Execute post requests.
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerDebug, nameof(BundlingModule), nameof(OnPostAuthenticateRequest), "End");
        }
    }
}
