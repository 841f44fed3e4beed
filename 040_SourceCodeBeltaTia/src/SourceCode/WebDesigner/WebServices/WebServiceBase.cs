using System;
using System.Globalization;
using System.Web;

namespace SourceCode.WebDesigner.WebServices
{
    /// <summary>
    /// Contains common methods for all web service classes.
    /// </summary>
    public abstract class WebServiceBase
    {
        /// <summary>
        /// Connection string token name. This value must match the web.config value.
        /// </summary>
        public const string C_HostServerConnectionStringToken = "HostServerConnectionString";
        /// <summary>
        /// Connection string token name. This value must match the web.config value.
        /// </summary>
        public const string C_K2SqlConnectionString = "K2SqlConnectionString";

        /// <summary>
        /// Constructor
        /// </summary>
        public WebServiceBase()
        {
            // Every service built on this base starts with a public response cacheable for one
            // hour; a derived service that returns per-user data must call SetToNoCache to
            // override this.
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            HttpContext.Current.Response.Cache.SetMaxAge(new TimeSpan(1, 0, 0));

            // An If-Modified-Since header is treated as a cache hit only while its date is within
            // the one hour max age set above.
            var modifiedIM = HttpContext.Current.Request.Headers.Get("If-Modified-Since");
            DateTime modifiedSince;
            if (String.IsNullOrEmpty(modifiedIM)
                || !DateTime.TryParse(modifiedIM, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out modifiedSince)
                || DateTime.UtcNow - modifiedSince >= new TimeSpan(1, 0, 0))
            {
                // Stamping the current time means the browser sends If-Modified-Since on its next
                // request, which the else branch answers with 304 while that date is within the max age.
                HttpContext.Current.Response.Cache.SetLastModified(DateTime.Now);
            }
            else
            {
                // Ending the response here stops the request before the derived service method
                // runs, so no body is sent with the 304.
                HttpContext.Current.Response.StatusCode = 304;
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Sets the content of response to NOT be cached.
        /// </summary>
        /// <example>base.SetToNoCache();</example>
        protected void SetToNoCache()
        {
            var cache = System.Web.HttpContext.Current.Response.Cache;
            cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            System.Web.HttpContext.Current.Response.AppendHeader("Pragma", "no-cache");
            System.Web.HttpContext.Current.Response.AppendHeader("Expires", "0");
        }

        /// <summary>
        /// Capture the identity of the current thread and hold it. Set the state to the
        /// identity of the HttpContext.User. This function can revert the thread state back to its 
        /// original if revert == true.
        /// </summary>
        /// <param name="revert">
        /// Indicate that the current thread identity should be reverted back to its original state.
        /// </param>
        private void EnsureThreadIdentity(bool revert)
        {
            // A call with revert false must always be paired with a later call with revert true,
            // or the swapped principal stays on the thread.
            if (!revert)
            {
                //Only act when the request user identity does not match the current thread identity.
                //All code called from the web service must be wrapped with try .. finally
                //and have this method called in both the try and finally blocks otherwise
                //the thread identity state will not be the same as the security server.
                if ((HttpContext.Current != null)
                    && (HttpContext.Current.User != null)
                    && (HttpContext.Current.User.Identity != null)
                    && (!HttpContext.Current.User.Identity.Name.Equals(System.Threading.Thread.CurrentPrincipal.Identity.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // Held so the finally block can put the thread back; it is only set when the
                    // names differ, so a revert without a swap changes nothing.
                    _currentPrincipal = System.Threading.Thread.CurrentPrincipal;
                    if (HttpContext.Current.User.Identity is System.Security.Claims.ClaimsIdentity)
                    {
                        System.Threading.Thread.CurrentPrincipal = new System.Security.Claims.ClaimsPrincipal(HttpContext.Current.User.Identity);
                    }
                    // A WindowsIdentity is also a ClaimsIdentity, so this check runs second and
                    // its WindowsPrincipal replaces the ClaimsPrincipal set above.
                    if (HttpContext.Current.User.Identity is System.Security.Principal.WindowsIdentity)
                    {
                        System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(HttpContext.Current.User.Identity as System.Security.Principal.WindowsIdentity);
                    }
                }
            }
            else
            {
                if (_currentPrincipal != null)
                {
                    System.Threading.Thread.CurrentPrincipal = _currentPrincipal;
                }
            }
        }
        /// <summary>
        /// Holds the thread principal from before the swap; per instance, so one instance should
        /// not be shared across concurrent calls.
        /// </summary>
        private System.Security.Principal.IPrincipal _currentPrincipal;

        /// <summary>
        /// Creates the management client while the thread runs as the request user, then restores
        /// the earlier principal even if creation throws.
        /// </summary>
        internal Designer.Client.BeltaTiaManagementClient GetManagerClient()
        {
            try
            {
                EnsureThreadIdentity(false);
                return ServerProvider.ConnectionClass.GetBaseApi<Designer.Client.BeltaTiaManagementClient>();
            }
            finally
            {
                EnsureThreadIdentity(true);
            }
        }

        /// <summary>
        /// Get the loggedIn user name.
        /// </summary>
        internal string GetLoggedInUserName(System.Security.Principal.IIdentity currentUserIdentity)
        {
            // Throws if the identity passed in is null; no fallback name is given.
            return currentUserIdentity.Name;
        }
    }
}
