/*
 * Recovers from known claims token errors raised during a request. A static constructor parses a
 * semicolon-separated setting into a table keyed by error id, and Init hooks the application's
 * Error event. The handler takes the id before the first colon of a SecurityTokenException message
 * and looks it up in that table. A matching entry can sign the user out, clear the error and
 * redirect to the same URL or a configured one, or leave the error for normal handling.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using System.Web;
using System.Xml;
using SourceCode.Hosting.Exceptions;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    public class ClaimsAuthenticationModule : IHttpModule
    {
        #region Static Support

        /// <summary>
        /// Prepare the static constructor...
        /// </summary>
        static ClaimsAuthenticationModule()
        {
            // The table is built once per AppDomain and only read afterwards, so every module
            // instance shares it.
            _claimsHandledErrors = new Dictionary<string, ClaimsErrorConfigItem>();

            // Entries are id,signOut,redirect joined by ';', so 'ABC1,false,/Home.aspx' gives key
            // 'ABC1' with PerformSignOut false and RedirectUrl '/Home.aspx'. The built-in default
            // applies only when the key is absent; an empty value yields an empty table.
            string claimsErroHandling = ConfigurationManager.AppSettings["Authentication.ClaimsErrorHandling"] ??
                          "ID4148,true,refresh;ID4243,true,refresh;ID4223,true,refresh";

            if (!string.IsNullOrEmpty(claimsErroHandling))
            {
                string[] settings = claimsErroHandling.Split(';');
                foreach (string setting in settings)
                {
                    string[] parts = setting.Split(',');
                    // Entries without exactly three parts are skipped. parts[0] is not trimmed, so
                    // spaces around ';' become part of the key and will not match a message
                    // prefix.
                    if (parts.Length == 3)
                    {
                        var item = new ClaimsErrorConfigItem();
                        // XmlConvert.ToBoolean accepts true, false, 1 or 0; any other value throws
                        // here, and so does a repeated id in Add below, which makes the type fail
                        // to initialise.
                        item.PerformSignOut = XmlConvert.ToBoolean((parts[1] ?? "true").ToLowerInvariant().Trim());
                        item.RedirectUrl = (parts[2] ?? "refresh").Trim();
                        _claimsHandledErrors.Add(parts[0], item);
                    }
                }
            }

        }
        #endregion

        #region Declaration Part
        private static Dictionary<string, ClaimsErrorConfigItem> _claimsHandledErrors;
        #endregion

        #region IHttpModule Members

        /// <summary>
        /// Disposes of the resources (other than memory) used by the module that implements <see cref="T:System.Web.IHttpModule"></see>.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Initializes a module and prepares it to handle requests.
        /// </summary>
        /// <param name="context">
        /// An <see cref="T:System.Web.HttpApplication"></see> 
        /// that provides access to the methods, properties, 
        /// and events common to all application objects within an 
        /// ASP.NET application
        /// </param>
        public void Init(HttpApplication context)
        {
            context.Error += context_OnError;
        }

        /// <summary>
        /// Catch the error passed on to the claims handler and check for base
        /// errors we can solve the connection...
        /// </summary>
        /// <param name="sender">Object sending the error</param>
        /// <param name="e">Argument of the error</param>
        private void context_OnError(object sender, EventArgs e)
        {
            HttpApplication httpApp = sender as HttpApplication;
            if (httpApp != null)
            {
                HttpContext httpCtx = httpApp.Context;
                if (httpCtx != null)
                {
                    var ex = httpApp.Context.Server.GetLastError();

                    if (ex == null)
                        return;

                    // Only one level of wrapping is removed; if the inner exception is null or of
                    // another type, nothing below runs.
                    if (ex is AuthenticationException)
                        ex = ex.InnerException;

                    if (ex is SecurityTokenException)
                    {
                        if (ex.Message != null)
                        {                            
                            string msg = ex.Message.Trim();
                            Log.Message(Log.Level.Error, "ClaimsAuthenticationModule.context_OnError", msg);

                            // 'XYZ9: token rejected' gives errorId 'XYZ9'; a message without a
                            // colon, or starting with one, is ignored because idPos must be
                            // positive.
                            int idPos = msg.IndexOf(":");
                            if (idPos > 0)
                            {
                                string errorId = msg.Substring(0, idPos);
                                if (_claimsHandledErrors.ContainsKey(errorId))
                                {
                                    if (_claimsHandledErrors[errorId].PerformSignOut)
                                    {
                                        FederatedAuthentication.SessionAuthenticationModule.SignOut();
                                        FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                                        // Setting the cookie's expiry a year back makes the
                                        // browser drop it, so the next request starts without the
                                        // failed session.
                                        httpCtx.Response.Cookies[FederatedAuthentication.SessionAuthenticationModule.CookieHandler.Name].Expires = DateTime.Now.AddYears(-1);
                                    }
                                    // Compared case-insensitively: 'false' leaves the error in
                                    // place, 'refresh' reloads the current URL, and any other
                                    // value is the redirect target.
                                    if (_claimsHandledErrors[errorId].RedirectUrl.ToUpperInvariant() != "FALSE")
                                    {
                                        // The error is cleared first so ASP.NET does not go on to
                                        // render its error page for this request.
                                        httpCtx.Server.ClearError();
                                        if (_claimsHandledErrors[errorId].RedirectUrl.ToUpperInvariant() == "REFRESH")
                                        {
                                            httpCtx.Response.Redirect(httpCtx.Request.Url.ToString());
                                        }
                                        else
                                        {
                                            httpCtx.Response.Redirect(_claimsHandledErrors[errorId].RedirectUrl);
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

    public class ClaimsErrorConfigItem
    {
        public bool PerformSignOut { get; set; }
        public string RedirectUrl { get; set; }
    }
}
